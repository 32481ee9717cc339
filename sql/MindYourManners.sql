-- Schema of the database that ReputationMinder stores its snapshots in, for a real SQL Server.
CREATE DATABASE MindYourManners;
GO
USE MindYourManners;
GO
CREATE TABLE dbo.EntitySnapshot
(
    EntityID int NOT NULL,
    SnapshotTS datetime NOT NULL,
    Reputation int NOT NULL,
    LastSeen datetime NOT NULL
);
GO
CREATE PROCEDURE dbo.EntitySnapshotAdd
    @EntityID int,
    @SnapshotTS datetime,
    @Reputation int,
    @LastSeen datetime
AS
    INSERT INTO dbo.EntitySnapshot (EntityID, SnapshotTS, Reputation, LastSeen)
    VALUES (@EntityID, @SnapshotTS, @Reputation, @LastSeen);
GO
