-- Licensing database of Pulsar.Complex.Licensing.Database: the schemas and tables that the DTOs'
-- DbScheme/DbTable/DbField attributes name. Column types follow the DTO property types exactly
-- (Guid = uuid, int = integer, bool = boolean, string = text, DateTime = timestamp), because
-- Repository<T> sets each property from the column value as it is read. Ids are made in code.
CREATE SCHEMA "Authentication";
CREATE SCHEMA "Customers";
CREATE SCHEMA "Dictionary";
CREATE SCHEMA "Keys";
CREATE SCHEMA "Workers";

CREATE TABLE "Authentication"."Logins" (
    "Id" uuid PRIMARY KEY,
    "Username" text,
    "Salt" text,
    "Verifier" text,
    "Banned" boolean NOT NULL
);

CREATE TABLE "Customers"."Customers" (
    "Id" uuid PRIMARY KEY,
    "Name" text,
    "E-Mail" text,
    "Description" text,
    "Phone" text,
    "LoginId" uuid NOT NULL
);

CREATE TABLE "Customers"."Invoices" (
    "Id" uuid PRIMARY KEY,
    "DateTime" timestamp NOT NULL,
    "Number" text,
    "CustomerId" uuid NOT NULL,
    "WorkerId" uuid NOT NULL,
    "Description" text
);

CREATE TABLE "Dictionary"."Devices" (
    "Id" uuid PRIMARY KEY,
    "Index" integer NOT NULL,
    "Name" text,
    "Description" text
);

CREATE TABLE "Keys"."ActivationKeys" (
    "Id" uuid PRIMARY KEY,
    "LicenseType" integer NOT NULL,
    "CustomerId" uuid NOT NULL,
    "FeaturesMask" integer NOT NULL,
    "BackupActivationFired" boolean NOT NULL,
    "Banned" boolean NOT NULL,
    "RollbacksCount" integer NOT NULL,
    "LastRollbackDate" timestamp NULL
);

CREATE TABLE "Keys"."ActivationInformation" (
    "Id" uuid PRIMARY KEY,
    "ActivationKeyId" uuid NOT NULL,
    "DateTime" timestamp NOT NULL,
    "TotalWorkplaceHash" text,
    "OperatingSystemHash" text,
    "CentralProcessorHash" text,
    "HardDiskDrivesHash" text,
    "MemoryHash" text
);

CREATE TABLE "Keys"."AdditionalLicenseInfo" (
    "Id" uuid PRIMARY KEY,
    "ActivationKeyId" uuid NOT NULL,
    "DeviceTypeId" uuid NOT NULL,
    "DevicesCount" integer NOT NULL,
    "InvoiceId" uuid NOT NULL
);

CREATE TABLE "Keys"."UniversalLicenseInfo" (
    "Id" uuid PRIMARY KEY,
    "DevicesCount" integer NOT NULL,
    "ActivationKeyId" uuid NOT NULL,
    "InvoiceId" uuid NOT NULL
);

CREATE TABLE "Workers"."Workers" (
    "Id" uuid PRIMARY KEY,
    "FirstName" text,
    "LastName" text,
    "PersonnelNumber" text,
    "LoginId" uuid NOT NULL,
    "UserType" integer NOT NULL,
    "Banned" boolean NOT NULL
);
