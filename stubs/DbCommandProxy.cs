// Part of the stand-ins (see README): hands a data step a connection whose commands run in the
// upgrade's transaction and, for the SQL CE stand-in, get their SQL CE text mapped to SQLite.
using System;
using System.Data;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;

namespace FluentMigrator
{
    public class DbCommandProxy : DispatchProxy
    {
        private object _target;
        private IDbTransaction _transaction;
        private Func<string, string> _translate;

        public static IDbConnection Wrap(IDbConnection connection, IDbTransaction transaction, Func<string, string> translate)
        {
            return Create<IDbConnection>(connection, transaction, translate);
        }

        private static T Create<T>(object target, IDbTransaction transaction, Func<string, string> translate)
        {
            var proxy = Create<T, DbCommandProxy>();
            var self = (DbCommandProxy)(object)proxy;
            self._target = target;
            self._transaction = transaction;
            self._translate = translate;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (_target is IDbConnection connection && method.Name == nameof(IDbConnection.CreateCommand))
            {
                var command = connection.CreateCommand();
                if (_transaction != null)
                    command.Transaction = _transaction;
                return Create<IDbCommand>(command, _transaction, _translate);
            }

            if (_target is IDbCommand && method.Name == "set_" + nameof(IDbCommand.CommandText) && _translate != null)
                args[0] = _translate((string)args[0]);

            // SQL CE matches parameter names whatever their case; SQLite only as they are written.
            if (_target is IDbCommand executed && method.Name.StartsWith("Execute") && _translate != null)
            {
                foreach (IDataParameter parameter in executed.Parameters)
                {
                    var written = Regex.Match(executed.CommandText, Regex.Escape(parameter.ParameterName) + @"\b", RegexOptions.IgnoreCase);
                    if (written.Success)
                        parameter.ParameterName = written.Value;
                }
            }

            return InvokeOn(_target, method, args);
        }

        /// <summary>Calls the proxied object, throwing what it throws.</summary>
        internal static object InvokeOn(object target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
