// Stand-in for the vendor's FluentMigrator fork: the members its Migration base adds on top of
// upstream FluentMigrator 8 (Task, Database), and the index options of ForkIndexExtensions.cs that
// it evaluates when the upgrade runs. It stands in the upgrades' namespace so that VersionUpgrade's
// ": Migration" finds it before upstream's class of that name.
using System;
using System.Linq;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Expressions;
using FluentMigrator.Infrastructure;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades
{
    public abstract class Migration : FluentMigrator.Migration
    {
        private IMigrationContext _context;

        protected Migration()
        {
            Task = new MigrationTasks(this);
        }

        /// <summary>Data steps, each run with the processor in order with the upgrade's other expressions.</summary>
        protected MigrationTasks Task { get; }

        /// <summary>The running processor's database type.</summary>
        protected string Database => _context.QuerySchema.DatabaseType;

        public override void GetUpExpressions(IMigrationContext context)
        {
            _context = context;
            try
            {
                base.GetUpExpressions(context);
            }
            finally
            {
                _context = null;
            }

            var expressions = context.Expressions.ToList();
            context.Expressions.Clear();
            foreach (var expression in expressions)
            {
                context.Expressions.Add(ForkIndexExtensions.WithRunTimeConditions(expression));
            }
        }

        public sealed class MigrationTasks
        {
            private readonly Migration _migration;

            internal MigrationTasks(Migration migration)
            {
                _migration = migration;
            }

            public void Add(Action<IMigrationProcessor> step)
            {
                _migration._context.Expressions.Add(new ProcessorStepExpression(step));
            }
        }
    }

    /// <summary>A step that runs with the migration processor when its turn comes.</summary>
    internal sealed class ProcessorStepExpression : MigrationExpressionBase
    {
        private readonly Action<IMigrationProcessor> _step;

        public ProcessorStepExpression(Action<IMigrationProcessor> step)
        {
            _step = step;
        }

        public override void ExecuteWith(IMigrationProcessor processor)
        {
            _step(ForkProcessor.Wrap(processor));
        }
    }

    /// <summary>The processor as the fork's steps get it: an update with no conditions is one on every row.</summary>
    internal class ForkProcessor : DispatchProxy
    {
        private IMigrationProcessor _processor;

        public static IMigrationProcessor Wrap(IMigrationProcessor processor)
        {
            var proxy = Create<IMigrationProcessor, ForkProcessor>();
            ((ForkProcessor)(object)proxy)._processor = processor;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (args?.Length == 1 && args[0] is UpdateDataExpression update && (update.Where == null || update.Where.Count == 0))
                update.IsAllRows = true;
            return DbCommandProxy.InvokeOn(_processor, method, args);
        }
    }
}
