-- Stand-in for the company database: only the tables and columns that the extension and the
-- framework stand-in read or write.
DROP SCHEMA IF EXISTS public CASCADE;
CREATE SCHEMA public;

-- Registration
CREATE TABLE "PMX_EXTY" ("Code" varchar(50) PRIMARY KEY, "Name" varchar(254), "InterfaceType" varchar(254));
CREATE TABLE "PMX_EXTN" ("Code" varchar(50) PRIMARY KEY, "Name" varchar(254), "ExtensionTypeCode" varchar(50), "Type" varchar(254));
CREATE TABLE "PMX_EXPA" ("Code" varchar(50) PRIMARY KEY, "Name" varchar(254), "ExtensionCode" varchar(50) NOT NULL REFERENCES "PMX_EXTN",
    "ConvertorCode" varchar(50), "GeneralParameterCode" varchar(50), "DefaultValue" varchar(254), "Sequence" int NOT NULL);
CREATE TABLE "PMX_PROP" ("Code" varchar(50) PRIMARY KEY, "Name" varchar(254), "ExtensionTypeCode" varchar(50), "ExtensionCode" varchar(50));

-- Items and purchase orders
CREATE TABLE "OITM" ("ItemCode" varchar(50) PRIMARY KEY, "ManBtchNum" varchar(1) NOT NULL DEFAULT 'N', "NumInBuy" float8 NOT NULL DEFAULT 1);
CREATE TABLE "OPOR" ("DocEntry" int PRIMARY KEY, "DocNum" int NOT NULL UNIQUE, "CardCode" varchar(50), "CardName" varchar(100));
CREATE TABLE "POR1" ("DocEntry" int REFERENCES "OPOR", "LineNum" int, "ObjType" varchar(20) NOT NULL DEFAULT '22',
    "ItemCode" varchar(50) NOT NULL REFERENCES "OITM", "Quantity" float8 NOT NULL, "NumPerMsr" float8, PRIMARY KEY ("DocEntry", "LineNum"));

-- Batches and their attributes
CREATE TABLE "PMX_ITRI" ("InternalKey" serial PRIMARY KEY, "ItemCode" varchar(50) NOT NULL REFERENCES "OITM", "BatchNumber" varchar(50) NOT NULL,
    UNIQUE ("ItemCode", "BatchNumber"));
CREATE TABLE "PMX_ITBA" ("ItriKey" int REFERENCES "PMX_ITRI", "BatchAttributeCode" varchar(50), "Value" varchar(254),
    PRIMARY KEY ("ItriKey", "BatchAttributeCode"));

-- Logistic units and the stock on them
CREATE TABLE "PMX_LUID" ("InternalKey" serial PRIMARY KEY, "SSCC" varchar(18) UNIQUE, "SupplierLogisticUnitID" varchar(50),
    "MasterLUID" int REFERENCES "PMX_LUID");
CREATE TABLE "PMX_INVT" ("InternalKey" serial PRIMARY KEY, "ItemCode" varchar(50) NOT NULL REFERENCES "OITM",
    "LogUnitIdentKey" int REFERENCES "PMX_LUID", "Quantity" float8 NOT NULL, UNIQUE ("ItemCode", "LogUnitIdentKey"));

-- Advance shipping notice lines
CREATE TABLE "PMX_ASND" ("InternalKey" serial PRIMARY KEY, "BaseType" varchar(20), "BaseEntry" int, "BaseLine" int,
    "CardCode" varchar(50), "CardName" varchar(100), "ItemCode" varchar(50) REFERENCES "OITM",
    "ItemTransactionalInfoKey" int REFERENCES "PMX_ITRI", "InventoryQuantity" float8, "QuantityPerUom" float8,
    "MasterLUID" int REFERENCES "PMX_LUID", "MasterSSCC" varchar(18), "LUID" int REFERENCES "PMX_LUID", "SSCC" varchar(18),
    "GroupBy" int, "UF1" varchar(254));
