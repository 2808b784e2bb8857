-- Nachrichten des Herstellers: daraus wird MibelixCom.ai10 gebaut (sqlite3 MibelixCom.ai10 < MibelixCom.sql).
CREATE TABLE messages (nr INTEGER PRIMARY KEY, type INTEGER, filename TEXT, validfrom TEXT, validto TEXT, url TEXT, priority INTEGER, displaytime INTEGER, headline TEXT, file TEXT, read INTEGER);
