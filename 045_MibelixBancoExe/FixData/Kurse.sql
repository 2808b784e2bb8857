-- Wertpapierkurse: daraus wird Kurse.ai10 gebaut (sqlite3 Kurse.ai10 < Kurse.sql).
CREATE TABLE Aktien (ID INTEGER PRIMARY KEY, WKN TEXT, ISIN TEXT, Name TEXT);
CREATE TABLE Kurse (ID INTEGER PRIMARY KEY, AktienID INTEGER, Datum TEXT, Kurs TEXT);
