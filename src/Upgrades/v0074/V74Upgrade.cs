/*
 * Migration 74 creates the FileData table and writes one row into it holding a new GUID and 16
 * random non-zero bytes, so each database that runs this upgrade gets its own pair of values.
 */
using System;
using System.Security.Cryptography;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Utilities;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0074;

[Migration( 74 )]
public class V74Upgrade : VersionUpgrade
{
    private const string Db_Table_FileData = "FileData";
    private const string Db_Column_FileId = "FileId";
    private const string Db_Column_FileNumber = "FileNumber";
    private const int File_Number_Size = 16;

    protected override void AddNewSchema()
    {
        Create.Table( Db_Table_FileData )
              .WithCommonColumns()
              .WithColumn( Db_Column_FileId ).AsGuid().NotNullable()
              .WithColumn( Db_Column_FileNumber ).AsCustom( Binary_Column_16_Bytes ).Nullable();
    }

    protected override void AlterData()
    {
        var fileId     = Guid.NewGuid();
        var fileNumber = new byte[File_Number_Size];

        using ( var RNG = RandomNumberGenerator.Create() )
        {
            // GetNonZeroBytes fills all 16 bytes from a cryptographic generator and never yields a
            // 0 byte; the generator is disposed as soon as the buffer is filled.
            RNG.GetNonZeroBytes( fileNumber );
        }

        Insert.IntoTable( Db_Table_FileData )
                .Row( new
                {
                    FileId     = fileId,
                    FileNumber = fileNumber
                } );
    }

    protected override void ApplyConstraints()
    {
    }

    protected override void DropObsoleteSchema()
    {
    }
}
