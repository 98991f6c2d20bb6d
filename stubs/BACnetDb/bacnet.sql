-- Stand-in for the BACnet system's MySQL database that BACnetAdmin (ExcelVEOAddIn/src/BACnetAdmin.cs)
-- reads and writes, loaded into MariaDB: the schema its queries imply, a small seed, and the user and
-- password its connection strings name. One database per connection string (the project id with '_'
-- for '-'); the Demo one is a copy. Loading it again resets both. As root: mariadb < bacnet.sql
-- Ids are Guids written '{...}', as BACnetAdmin writes and matches them; timestamps are UTC.
-- MySql.Data reads the ids of SHOW COLLATION as numbers when it opens a connection; MariaDB 10.10+ lists
-- collations without ids unless old_mode has NO_NULL_COLLATION_IDS (until the server restarts).
SET GLOBAL old_mode = 'UTF8_IS_UTF8MB3,NO_NULL_COLLATION_IDS';
DROP DATABASE IF EXISTS Project_e051c539_0db4_4f21_8012_2dfa00eaf219;
CREATE DATABASE Project_e051c539_0db4_4f21_8012_2dfa00eaf219;
USE Project_e051c539_0db4_4f21_8012_2dfa00eaf219;

CREATE TABLE PollingGroup (
  polling_group_id CHAR(38) NOT NULL PRIMARY KEY,
  name VARCHAR(255) NOT NULL
);

-- A sensor is polled by one group at most: REPLACE moves it, DELETE by sensor id frees it, and the
-- LEFT JOINs of GetBODs give one row per sensor, as GetBODCount counts them.
CREATE TABLE PollingGroupAssociations (
  veo_sensor_id CHAR(38) NOT NULL PRIMARY KEY,
  polling_group_id CHAR(38) NOT NULL,
  KEY (polling_group_id)
);

CREATE TABLE BacnetObjectDescriptor (
  veo_sensor_id CHAR(38) NOT NULL PRIMARY KEY,
  device_instance INT NOT NULL,
  object_type INT NOT NULL,
  object_instance INT NOT NULL,
  name VARCHAR(255) NOT NULL,
  description VARCHAR(255) NOT NULL DEFAULT '',
  sensor_exists TINYINT NOT NULL DEFAULT 1,
  out_of_service TINYINT NOT NULL DEFAULT 0,
  UNIQUE KEY (device_instance, object_type, object_instance)
);

CREATE TABLE SensorData (
  veo_sensor_id CHAR(38) NOT NULL,
  timestamp DATETIME NOT NULL,
  value_float DOUBLE NULL,
  value_int INT NULL,
  PRIMARY KEY (veo_sensor_id, timestamp)
);

INSERT INTO PollingGroup VALUES
  ('{9a000000-0000-4000-8000-000000000001}', 'AHU-1 temperatures'),
  ('{9a000000-0000-4000-8000-000000000002}', 'Chiller plant');

-- object_type: 0 analog input, 3 binary input
INSERT INTO BacnetObjectDescriptor VALUES
  ('{5e000000-0000-4000-8000-000000000001}', 1001, 0, 1, 'AHU1-SAT', 'AHU-1 supply air temperature', 1, 0),
  ('{5e000000-0000-4000-8000-000000000002}', 1001, 0, 2, 'AHU1-RAT', 'AHU-1 return air temperature', 1, 0),
  ('{5e000000-0000-4000-8000-000000000003}', 2001, 0, 1, 'CH1-CHWST', 'Chiller 1 chilled water supply temperature', 1, 0),
  ('{5e000000-0000-4000-8000-000000000004}', 2001, 3, 5, 'CH1-RUN', 'Chiller 1 run status', 1, 0),
  ('{5e000000-0000-4000-8000-000000000005}', 1001, 0, 9, 'AHU1-MAT', 'AHU-1 mixed air temperature (removed)', 0, 0),
  ('{5e000000-0000-4000-8000-000000000006}', 2001, 0, 7, 'CH1-CDWST', 'Chiller 1 condenser water supply temperature', 1, 1);

INSERT INTO PollingGroupAssociations VALUES
  ('{5e000000-0000-4000-8000-000000000001}', '{9a000000-0000-4000-8000-000000000001}'),
  ('{5e000000-0000-4000-8000-000000000002}', '{9a000000-0000-4000-8000-000000000001}'),
  ('{5e000000-0000-4000-8000-000000000003}', '{9a000000-0000-4000-8000-000000000002}');

INSERT INTO SensorData VALUES
  ('{5e000000-0000-4000-8000-000000000001}', '2024-05-01 08:00:00', 13.2, NULL),
  ('{5e000000-0000-4000-8000-000000000001}', '2024-05-01 09:30:00', 13.8, NULL),
  ('{5e000000-0000-4000-8000-000000000001}', '2024-05-01 10:00:00', 14.1, NULL),
  ('{5e000000-0000-4000-8000-000000000001}', '2024-05-01 10:30:00', 14.6, NULL),
  ('{5e000000-0000-4000-8000-000000000001}', '2024-05-01 12:00:00', 15.0, NULL),
  ('{5e000000-0000-4000-8000-000000000002}', '2024-05-01 10:00:00', 22.4, NULL),
  ('{5e000000-0000-4000-8000-000000000003}', '2024-05-01 10:00:00', 6.7, NULL),
  ('{5e000000-0000-4000-8000-000000000004}', '2024-05-01 10:00:00', NULL, 1);

DROP DATABASE IF EXISTS Project_5cbbd402_78a9_4396_be86_76cf3ffc6a80;
CREATE DATABASE Project_5cbbd402_78a9_4396_be86_76cf3ffc6a80;
USE Project_5cbbd402_78a9_4396_be86_76cf3ffc6a80;
CREATE TABLE PollingGroup LIKE Project_e051c539_0db4_4f21_8012_2dfa00eaf219.PollingGroup;
CREATE TABLE PollingGroupAssociations LIKE Project_e051c539_0db4_4f21_8012_2dfa00eaf219.PollingGroupAssociations;
CREATE TABLE BacnetObjectDescriptor LIKE Project_e051c539_0db4_4f21_8012_2dfa00eaf219.BacnetObjectDescriptor;
CREATE TABLE SensorData LIKE Project_e051c539_0db4_4f21_8012_2dfa00eaf219.SensorData;
INSERT INTO PollingGroup SELECT * FROM Project_e051c539_0db4_4f21_8012_2dfa00eaf219.PollingGroup;
INSERT INTO PollingGroupAssociations SELECT * FROM Project_e051c539_0db4_4f21_8012_2dfa00eaf219.PollingGroupAssociations;
INSERT INTO BacnetObjectDescriptor SELECT * FROM Project_e051c539_0db4_4f21_8012_2dfa00eaf219.BacnetObjectDescriptor;
INSERT INTO SensorData SELECT * FROM Project_e051c539_0db4_4f21_8012_2dfa00eaf219.SensorData;

CREATE OR REPLACE USER 'DB_USER_PLACEHOLDER'@'%' IDENTIFIED BY 'DB_PASSWORD_PLACEHOLDER';
GRANT SELECT, INSERT, UPDATE, DELETE ON Project_e051c539_0db4_4f21_8012_2dfa00eaf219.* TO 'DB_USER_PLACEHOLDER'@'%';
GRANT SELECT, INSERT, UPDATE, DELETE ON Project_5cbbd402_78a9_4396_be86_76cf3ffc6a80.* TO 'DB_USER_PLACEHOLDER'@'%';
