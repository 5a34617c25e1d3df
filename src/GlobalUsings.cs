// The usings that the file-scoped upgrades (Upgrades/v0122–v0137) take for granted.
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using FluentMigrator;
global using FluentMigrator.Expressions;
global using FluentMigrator.Builders.Select;
global using FluentMigrator.Builders.Update;
