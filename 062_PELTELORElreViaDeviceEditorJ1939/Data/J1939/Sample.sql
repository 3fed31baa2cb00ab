-- A small J1939 database (the tables PG, Signal and PG_Signal that part 062 reads): cruise control/vehicle speed
-- (broadcast) with two signals and a request (peer to peer).
CREATE TABLE PG (PGN INTEGER, Name TEXT, Description TEXT, Length INTEGER, Priority INTEGER);
CREATE TABLE Signal (SPN INTEGER, Name TEXT, Description TEXT, Unit TEXT, BigEndian BOOLEAN, BitLength INTEGER, DataType INTEGER, Min REAL, Max REAL, Scaling REAL, Offset REAL);
CREATE TABLE PG_Signal (PGN INTEGER, SPN INTEGER, BitPos INTEGER);
INSERT INTO PG VALUES (65265, 'CCVS', 'Cruise Control/Vehicle Speed', 8, 6);
INSERT INTO PG VALUES (59904, 'RQST', 'Request', 3, 6);
INSERT INTO Signal VALUES (84, 'Wheel-Based Vehicle Speed', 'Speed of the vehicle', 'km/h', 0, 16, 0, 0, 250.996, 0.00390625, 0);
INSERT INTO Signal VALUES (595, 'Cruise Control Active', 'Cruise control is switched on', '', 0, 2, 0, 0, 3, 1, 0);
INSERT INTO Signal VALUES (2540, 'Parameter Group Number', 'Requested PGN', '', 0, 24, 0, 0, 16777215, 1, 0);
INSERT INTO PG_Signal VALUES (65265, 84, 8);
INSERT INTO PG_Signal VALUES (65265, 595, 24);
INSERT INTO PG_Signal VALUES (59904, 2540, 0);
