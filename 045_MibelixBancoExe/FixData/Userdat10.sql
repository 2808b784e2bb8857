-- Leere Benutzerliste: daraus wird Userdat10.new gebaut (sqlite3 Userdat10.new < Userdat10.sql).
CREATE TABLE UserDaten (UserID INTEGER PRIMARY KEY, Name TEXT, Pfad TEXT, IniDatei TEXT, Benutzertyp INTEGER, Aktiv BOOLEAN);
