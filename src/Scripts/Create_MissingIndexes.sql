-- The ChangeCtr indexes that the payroll tables lack.
CREATE INDEX [IX_PayRunTimesheetSelection_ChangeCtr] ON [PayRunTimesheetSelection] ([ChangeCtr])
GO
CREATE INDEX [IX_ProcessPayrollEmployeeFilter_ChangeCtr] ON [ProcessPayrollEmployeeFilter] ([ChangeCtr])
GO
