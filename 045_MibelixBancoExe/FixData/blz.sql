-- Bankleitzahlen (unverschlüsselt): daraus wird blz.ai10 gebaut (sqlite3 blz.ai10 < blz.sql).
-- Nur die Banken der Demodaten und Tests; die Namen sind Platzhalter.
CREATE TABLE banken8 (ID INTEGER PRIMARY KEY, BLZ TEXT, BIC TEXT, Bezeichnung TEXT, Ort TEXT);
INSERT INTO banken8 (ID, BLZ, BIC, Bezeichnung, Ort) VALUES (1, '10020030', 'DEMODEB1XXX', 'Demo-Bank', 'Musterstadt');
INSERT INTO banken8 (ID, BLZ, BIC, Bezeichnung, Ort) VALUES (2, '12030000', 'MUSTDEB1XXX', 'Muster-Bank', 'Musterstadt');
