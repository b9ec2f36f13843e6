-- The settings table that SenMail reads (select Id,Name from settings) when UploadPath.ini's
-- ConnectionString is set: the SMTP user, password, server and port. These rows point at the SMTP
-- stand-in (stubs/) on this machine.
CREATE TABLE settings (
    Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    Name NVARCHAR(255) NOT NULL
);

INSERT INTO settings (Id, Name) VALUES
    ('SMTPUSERNAME', 'obdario@localhost'),
    ('SMTPPASSWORD', 'obdario-smtp'),
    ('SMTPSERVER', '127.0.0.1'),
    ('SMTPPORTNO', '2525');
