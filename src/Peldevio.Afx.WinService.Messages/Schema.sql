-- The messages database, for SQL Server's stand-in here: MariaDB started with --sql-mode=MSSQL.
DROP DATABASE IF EXISTS dbo;
DROP DATABASE IF EXISTS [System];
CREATE DATABASE dbo;
CREATE DATABASE [System];

CREATE TABLE [System].Entity (EntityID INT PRIMARY KEY, Name VARCHAR(50) NOT NULL);
INSERT INTO [System].Entity VALUES (1, 'message');
CREATE FUNCTION [System].GetEntityID(entityName VARCHAR(50)) RETURNS INT
	RETURN (SELECT EntityID FROM [System].Entity WHERE Name = entityName);

CREATE TABLE dbo.Message (
	MessageID BIGINT AUTO_INCREMENT PRIMARY KEY,
	MessageTypeID TINYINT UNSIGNED NOT NULL,
	Sender LONGTEXT,
	Recipients LONGTEXT,
	CC LONGTEXT,
	BCC LONGTEXT,
	Subject LONGTEXT,
	MessageText LONGTEXT,
	IsHtml BOOLEAN NOT NULL DEFAULT 0,
	SentDate DATETIME(3),
	Retries INT NOT NULL DEFAULT 0,
	IsCancelled BOOLEAN NOT NULL DEFAULT 0,
	CreatedDate DATETIME(3) NOT NULL DEFAULT NOW(3),
	UpdatedByID BIGINT NOT NULL DEFAULT 0,
	UpdatedDate DATETIME(3) NOT NULL DEFAULT NOW(3)
);

CREATE TABLE dbo.Document (
	DocumentID BIGINT AUTO_INCREMENT PRIMARY KEY,
	EntityID INT NOT NULL,
	ItemID BIGINT NOT NULL,
	IsCancelled BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE dbo.DocumentContent (
	DocumentContentID BIGINT AUTO_INCREMENT PRIMARY KEY,
	DocumentID BIGINT NOT NULL REFERENCES dbo.Document (DocumentID),
	Name LONGTEXT,
	MimeType LONGTEXT,
	ContentBLOB LONGBLOB
);

CREATE TABLE dbo.MailSetting (
	MailSettingID TINYINT UNSIGNED PRIMARY KEY,
	Host LONGTEXT,
	Port INT NOT NULL,
	EnableSSL BOOLEAN NOT NULL DEFAULT 0,
	UseDefaultCredentials BOOLEAN NOT NULL DEFAULT 0,
	UserName LONGTEXT,
	Password LONGTEXT,
	Domain LONGTEXT
);

CREATE TABLE dbo.SmsSetting (
	SmsSettingID TINYINT UNSIGNED PRIMARY KEY,
	SmsDeliveryMethodID SMALLINT NOT NULL,
	UserName LONGTEXT,
	Password LONGTEXT,
	UserRef LONGTEXT
);

-- A message template, linked to the mailing category whose recipients get it (Pr_MessageCreateTemplatedEmails).
CREATE TABLE dbo.MessageTemplate (
	TemplateID INT PRIMARY KEY,
	MailingCategoryID INT NOT NULL,
	Sender LONGTEXT,
	Subject LONGTEXT,
	MessageText LONGTEXT,
	IsHtml BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE dbo.MailingCategoryRecipient (
	MailingCategoryID INT NOT NULL,
	Email VARCHAR(254) NOT NULL
);

CREATE PROCEDURE dbo.Pr_MessageCreateTemplatedEmails(MessageTemplateID INT)
	INSERT INTO dbo.Message (MessageTypeID, Sender, Recipients, Subject, MessageText, IsHtml)
	SELECT 1, t.Sender, r.Email, t.Subject, t.MessageText, t.IsHtml
	FROM dbo.MessageTemplate t JOIN dbo.MailingCategoryRecipient r ON r.MailingCategoryID = t.MailingCategoryID
	WHERE t.TemplateID = MessageTemplateID;
