-- Demo data: a supplier's purchase order 1001 with a batch-managed item line (12 items per
-- unit on the line) and a plain item line (6 items per purchase unit on the item).
INSERT INTO "OITM" ("ItemCode", "ManBtchNum", "NumInBuy") VALUES ('BATCHED', 'Y', 1), ('PLAIN', 'N', 6);
INSERT INTO "OPOR" ("DocEntry", "DocNum", "CardCode", "CardName") VALUES (1, 1001, 'S0001', 'Supplier One');
INSERT INTO "POR1" ("DocEntry", "LineNum", "ItemCode", "Quantity", "NumPerMsr") VALUES (1, 0, 'BATCHED', 10, 12), (1, 1, 'PLAIN', 20, NULL);
-- Two known supplier pallets: PAL-EMPTY holds no stock, PAL-STOCK holds 25 of PLAIN.
INSERT INTO "PMX_LUID" ("SSCC", "SupplierLogisticUnitID") VALUES ('000000000000000017', 'PAL-EMPTY'), ('000000000000000024', 'PAL-STOCK');
INSERT INTO "PMX_INVT" ("ItemCode", "LogUnitIdentKey", "Quantity") VALUES ('PLAIN', 2, 25);
