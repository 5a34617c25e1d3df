-- A company file at version 315: the tables and columns that upgrades 316 to 325 touch.
CREATE TABLE DbVersionInfo (Version INTEGER NOT NULL, AppliedOn DATETIME, Description TEXT);
CREATE UNIQUE INDEX UC_Version ON DbVersionInfo (Version);
WITH RECURSIVE v(n) AS (SELECT 70 UNION ALL SELECT n + 1 FROM v WHERE n < 315)
INSERT INTO DbVersionInfo (Version, AppliedOn, Description) SELECT n, '2026-01-01T00:00:00', 'V' || n FROM v;

CREATE TABLE Account (RecordID INTEGER PRIMARY KEY AUTOINCREMENT, ChangeCtr rowversion NOT NULL DEFAULT 0, Name TEXT);
CREATE TABLE BusinessEvent (RecordID INTEGER PRIMARY KEY AUTOINCREMENT, ChangeCtr rowversion NOT NULL DEFAULT 0, Type INTEGER);
CREATE TABLE BankFeedTransaction (RecordID INTEGER PRIMARY KEY AUTOINCREMENT, ChangeCtr rowversion NOT NULL DEFAULT 0, Amount NUMERIC);
CREATE TABLE CompanyPreferences (RecordID INTEGER PRIMARY KEY AUTOINCREMENT, ChangeCtr rowversion NOT NULL DEFAULT 0,
    PrintOnlinePaymentInvoicePdfAppendix BIT NOT NULL DEFAULT 0);
CREATE TABLE Item (RecordID INTEGER PRIMARY KEY AUTOINCREMENT, ChangeCtr rowversion NOT NULL DEFAULT 0, ItemDescription TEXT NOT NULL);
CREATE TABLE InvoicePaymentSchedule (RecordID INTEGER PRIMARY KEY AUTOINCREMENT, ChangeCtr rowversion NOT NULL DEFAULT 0, Amount NUMERIC);

INSERT INTO CompanyPreferences (PrintOnlinePaymentInvoicePdfAppendix) VALUES (0);
INSERT INTO Item (ItemDescription) VALUES ('Widget');
INSERT INTO InvoicePaymentSchedule (Amount) VALUES (10.5);
