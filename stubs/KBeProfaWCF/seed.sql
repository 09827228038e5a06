-- Stand-in for the Kactus application server: the seed of its in-memory database. Each table is a provider.
CREATE TABLE usuarios (usuario TEXT PRIMARY KEY, clave TEXT NOT NULL, nombre TEXT);
INSERT INTO usuarios VALUES ('kactus', 'kactus', 'Administrador Kactus');
CREATE TABLE empresas (codigo TEXT PRIMARY KEY, nombre TEXT);
INSERT INTO empresas VALUES ('01', 'Digital Ware'), ('02', 'Nomina de Pruebas');
CREATE TABLE programas (codigo TEXT PRIMARY KEY, ruta TEXT);
INSERT INTO programas VALUES ('NMCONTRA', 'C:\Kactus\NMCONTRA.exe'), ('NMLIQUID', 'C:\Kactus\NMLIQUID.exe');
CREATE TABLE salidas (programa TEXT, usuario TEXT, fecha TEXT);
CREATE TABLE rmt (empresa TEXT, dato TEXT);
