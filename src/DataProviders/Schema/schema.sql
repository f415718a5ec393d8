-- MariaDB schema of the bot (10.11 or later): every table, key and index the models
-- (src/DataProviders/Models, TTRatingDB) and the queries need. Apply it once to an empty
-- database: mariadb --default-character-set=utf8mb4 DBNAME < schema.sql

ALTER DATABASE CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE `AccountRemovals` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Email` varchar(255) NOT NULL,
    `Reason` longtext NULL,
    `Created` datetime(6) NOT NULL,
    `Completed` datetime(6) NULL,
    CONSTRAINT `PK_AccountRemovals` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `IdempotencyKeys` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `PlayerId` int NOT NULL,
    `KeyHash` binary(32) NOT NULL,
    `RequestHash` binary(32) NOT NULL,
    `LockToken` bigint NOT NULL,
    `LockedAt` datetime(6) NOT NULL,
    `CreatedAt` datetime(6) NOT NULL,
    `StatusCode` int NULL,
    `ContentType` varchar(255) NULL,
    `Location` varchar(1024) NULL,
    `ResponseBody` mediumblob NULL,
    CONSTRAINT `PK_IdempotencyKeys` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `KeyValueStore` (
    `Name` varchar(100) NOT NULL,
    `Value` json NOT NULL,
    `UpdatedAt` datetime(6) NOT NULL,
    CONSTRAINT `PK_KeyValueStore` PRIMARY KEY (`Name`)
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `Players` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `TelegramUserId` bigint NULL,
    `TelegramUsername` varchar(255) NULL,
    `Name` varchar(255) NULL,
    `Location` point NULL,
    `LastGameLocation` point NULL,
    `LastTokenDate` datetime(6) NULL,
    `ShouldCopyPmToTelegram` tinyint(1) NOT NULL,
    `UseRttfName` tinyint(1) NOT NULL,
    `RttfUsername` varchar(255) NULL,
    `CustomName` varchar(255) NULL,
    `Email` longtext NULL,
    `IsEmailVerified` tinyint(1) NOT NULL,
    `PendingEmail` varchar(255) NULL,
    `Password` varchar(255) NULL,
    `TelegramLanguageCode` varchar(10) NULL,
    `PreferredLanguageCode` varchar(10) NULL,
    `IsPMAllowed` tinyint(1) NOT NULL,
    `LastAvatarCheck` datetime(6) NULL,
    `Version` varchar(20) NULL,
    `RttfUserId` int NULL,
    `IsExternal` tinyint(1) NOT NULL,
    `IsTournamentGuest` tinyint(1) NOT NULL,
    `IsRttfProfileConfirmed` tinyint(1) NOT NULL,
    `RttfLinkedByPlayerId` int NULL,
    `RttfConfirmationCode` varchar(32) NULL,
    `RttfCity` varchar(100) NULL,
    `MainHand` tinyint NULL,
    `RttfBornYear` int NULL,
    `CreatedAt` datetime(6) NOT NULL,
    `ComputedCountryCode` varchar(2) NULL,
    `ComputedCountryAt` datetime(6) NULL,
    `LastChatLocation` point NULL,
    CONSTRAINT `PK_Players` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `StatsSnapshots` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Kind` varchar(32) NOT NULL,
    `Range` varchar(8) NOT NULL,
    `AsOf` datetime(6) NOT NULL,
    `Payload` json NOT NULL,
    `UpdatedAt` datetime(6) NOT NULL,
    CONSTRAINT `PK_StatsSnapshots` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `Venues` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Name` varchar(255) NOT NULL,
    `Place` longtext NULL,
    `TimeZone` varchar(64) NULL,
    `Location` point NULL,
    CONSTRAINT `PK_Venues` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `Chats` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `TelegramChatId` bigint NOT NULL,
    `LanguageCode` longtext NOT NULL,
    `TopLimit` int NOT NULL,
    `TopInterval` enum('Full','Daily','Weekly','Monthly','Yearly') NOT NULL,
    `DefaultTopicId` int NULL,
    `Name` longtext NULL,
    `ChatLink` longtext NULL,
    `LastMessageId` int NULL,
    `LastMessagePlayerId` int NULL,
    `UpdateDate` datetime(6) NOT NULL,
    `RemoveJoinMessages` tinyint(1) NOT NULL,
    `IsInaccessible` tinyint(1) NOT NULL,
    `Location` point NULL,
    CONSTRAINT `PK_Chats` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_Chats_Players_LastMessagePlayerId` FOREIGN KEY (`LastMessagePlayerId`) REFERENCES `Players` (`Id`) ON DELETE SET NULL
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `ConfirmationMessages` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `PlayerId` int NOT NULL,
    `TelegramChatId` bigint NOT NULL,
    `MessageId` int NOT NULL,
    `TopicId` int NULL,
    `CreatedAt` datetime(6) NOT NULL,
    CONSTRAINT `PK_ConfirmationMessages` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ConfirmationMessages_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `Dialogs` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `TelegramChatId` bigint NOT NULL,
    `TelegramTopicId` int NULL,
    `TelegramMessageId` int NULL,
    `EphemeralMessageId` int NULL,
    `ReceiverUserId` bigint NULL,
    `PlayerId` int NULL,
    `ICommandClass` blob NOT NULL,
    `CommandType` longtext NOT NULL,
    `IsCompleted` tinyint(1) NOT NULL,
    `UpdateDate` datetime(6) NOT NULL,
    CONSTRAINT `PK_Dialogs` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_Dialogs_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE SET NULL
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `ExceptionLog` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `PlayerId` int NULL,
    `Message` longtext NOT NULL,
    `StackTrace` longtext NULL,
    `DeviceInfo` varchar(512) NULL,
    `AppVersion` varchar(20) NOT NULL,
    `Version` varchar(20) NOT NULL,
    `AdditionalInfo` json NULL,
    `CreatedAt` datetime(6) NOT NULL,
    CONSTRAINT `PK_ExceptionLog` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ExceptionLog_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE SET NULL
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `FcmTokens` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Token` longtext NOT NULL,
    `Created` datetime(6) NOT NULL,
    `IsInactive` tinyint(1) NOT NULL,
    `Platform` int NOT NULL,
    `PlayerId` int NOT NULL,
    CONSTRAINT `PK_FcmTokens` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_FcmTokens_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `Hands` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Rating` int NOT NULL,
    `PlayerId` int NOT NULL,
    `HandType` enum('Main','Weak') NOT NULL,
    `Games` int NOT NULL,
    `QualificationPoints` int NOT NULL,
    `IsRated` tinyint(1) NOT NULL,
    `IsInactiveNotificationSent` tinyint(1) NOT NULL,
    `Comment` longtext NULL,
    `ExternalTournamentsCount` int NULL,
    CONSTRAINT `PK_Hands` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_Hands_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `Images` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Type` enum('Avatar') NOT NULL,
    `PlayerId` int NOT NULL,
    `TelegramFileId` longtext NULL,
    `Name` longtext NOT NULL,
    `Updated` datetime(6) NOT NULL,
    CONSTRAINT `PK_Images` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_Images_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `LoginExchangeTokens` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Token` varchar(255) NOT NULL,
    `Expires` datetime(6) NOT NULL,
    `Created` datetime(6) NOT NULL,
    `Used` datetime(6) NULL,
    `PlayerId` int NOT NULL,
    CONSTRAINT `PK_LoginExchangeTokens` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_LoginExchangeTokens_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `PlayerSessions` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Token` varchar(256) NOT NULL,
    `Expires` datetime(6) NOT NULL,
    `Created` datetime(6) NOT NULL,
    `Revoked` datetime(6) NULL,
    `ReplacedBySessionId` int NULL,
    `ClientInfo` varchar(512) NOT NULL,
    `IpAddress` varchar(45) NOT NULL,
    `PlayerId` int NOT NULL,
    CONSTRAINT `PK_PlayerSessions` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_PlayerSessions_PlayerSessions_ReplacedBySessionId` FOREIGN KEY (`ReplacedBySessionId`) REFERENCES `PlayerSessions` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_PlayerSessions_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `PrivateMessages` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `SenderId` int NOT NULL,
    `RecipientId` int NOT NULL,
    `Content` longtext NOT NULL,
    `SentAt` datetime(6) NOT NULL,
    `IsRead` tinyint(1) NOT NULL,
    `Location` point NULL,
    CONSTRAINT `PK_PrivateMessages` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_PrivateMessages_Players_RecipientId` FOREIGN KEY (`RecipientId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_PrivateMessages_Players_SenderId` FOREIGN KEY (`SenderId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `RefreshTokens` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Token` longtext NOT NULL,
    `Expires` datetime(6) NOT NULL,
    `Created` datetime(6) NOT NULL,
    `Revoked` datetime(6) NULL,
    `ReplacedByTokenId` int NULL,
    `PlayerId` int NOT NULL,
    CONSTRAINT `PK_RefreshTokens` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_RefreshTokens_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_RefreshTokens_RefreshTokens_ReplacedByTokenId` FOREIGN KEY (`ReplacedByTokenId`) REFERENCES `RefreshTokens` (`Id`) ON DELETE SET NULL
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `SecurityAuditLog` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `PlayerId` int NOT NULL,
    `Event` int NOT NULL,
    `OldValue` varchar(255) NOT NULL,
    `NewValue` varchar(255) NOT NULL,
    `IpAddress` varchar(45) NOT NULL,
    `UserAgent` varchar(512) NOT NULL,
    `CreatedAt` datetime(6) NOT NULL,
    CONSTRAINT `PK_SecurityAuditLog` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_SecurityAuditLog_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `TelegramTokens` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Token` char(36) COLLATE ascii_general_ci NOT NULL,
    `PlayerId` int NOT NULL,
    `Created` datetime(6) NOT NULL,
    CONSTRAINT `PK_TelegramTokens` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_TelegramTokens_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `ChatAdmins` (
    `AdminChatsId` int NOT NULL,
    `AdminsId` int NOT NULL,
    CONSTRAINT `PK_ChatAdmins` PRIMARY KEY (`AdminChatsId`, `AdminsId`),
    CONSTRAINT `FK_ChatAdmins_Chats_AdminChatsId` FOREIGN KEY (`AdminChatsId`) REFERENCES `Chats` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ChatAdmins_Players_AdminsId` FOREIGN KEY (`AdminsId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `ExternalTournaments` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Link` longtext NOT NULL,
    `Name` longtext NOT NULL,
    `OriginalDate` datetime(6) NOT NULL,
    `ImportDate` datetime(6) NOT NULL,
    `IsFinished` tinyint(1) NOT NULL,
    `ChatId` int NULL,
    `TelegramTopicId` int NULL,
    `TelegramMessageId` int NULL,
    `ImportedById` int NOT NULL,
    `RevertedById` int NULL,
    CONSTRAINT `PK_ExternalTournaments` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ExternalTournaments_Chats_ChatId` FOREIGN KEY (`ChatId`) REFERENCES `Chats` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_ExternalTournaments_Players_ImportedById` FOREIGN KEY (`ImportedById`) REFERENCES `Players` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ExternalTournaments_Players_RevertedById` FOREIGN KEY (`RevertedById`) REFERENCES `Players` (`Id`) ON DELETE SET NULL
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `PlayersChats` (
    `PlayersId` int NOT NULL,
    `ChatsId` int NOT NULL,
    `LastActivity` date NOT NULL,
    CONSTRAINT `PK_PlayersChats` PRIMARY KEY (`PlayersId`, `ChatsId`),
    CONSTRAINT `FK_PlayersChats_Chats_ChatsId` FOREIGN KEY (`ChatsId`) REFERENCES `Chats` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_PlayersChats_Players_PlayersId` FOREIGN KEY (`PlayersId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `Tournaments` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Name` longtext NOT NULL,
    `Description` longtext NULL,
    `Status` enum('Draft','Registration','Active','Finished','Cancelled') NOT NULL,
    `TournamentType` enum('RoundRobin','SingleElimination','Mixed','League','DoubleRoundRobin','ConsolationShort','ConsolationLong','ConsolationMixed') NULL,
    `StartDate` datetime(6) NULL,
    `StartDateUtcOffsetMinutes` smallint NULL,
    `RegistrationDeadline` datetime(6) NULL,
    `Place` longtext NULL,
    `VenueId` int NULL,
    `ChatId` int NULL,
    `AnnouncementMessageId` int NULL,
    `AnnouncementChatId` bigint NULL,
    `OrganizerId` int NOT NULL,
    `MinRating` int NULL,
    `MaxRating` int NULL,
    `OnlyRated` tinyint(1) NOT NULL,
    `OnlyChatMembers` tinyint(1) NOT NULL,
    `MinParticipants` tinyint unsigned NULL,
    `MaxParticipants` tinyint unsigned NULL,
    `EntryFeeNote` longtext NULL,
    `Recap` longtext NULL,
    `ResultInputMode` enum('PlayersWithOrganizerConfirm','OrganizerOnly') NOT NULL,
    `AllowSelfScheduledScores` tinyint(1) NOT NULL,
    `LongRounds` tinyint unsigned NULL,
    `TablesCount` tinyint unsigned NULL,
    `AutoCallEnabled` tinyint(1) NOT NULL,
    `AllCompletedNotifiedAt` datetime(6) NULL,
    `ResultsPublishedAt` datetime(6) NULL,
    `CreatedAt` datetime(6) NOT NULL,
    `UpdatedAt` datetime(6) NOT NULL,
    `Version` bigint NOT NULL,
    `PlanJson` longtext NULL,
    `SchemaJson` longtext NULL,
    `IsOneDayFormat` tinyint(1) NOT NULL,
    `SetsInMatch` tinyint unsigned NOT NULL,
    `WalkoverScore` longtext NOT NULL,
    `NoShowTimeoutMinutes` tinyint unsigned NOT NULL,
    CONSTRAINT `PK_Tournaments` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_Tournaments_Chats_ChatId` FOREIGN KEY (`ChatId`) REFERENCES `Chats` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_Tournaments_Players_OrganizerId` FOREIGN KEY (`OrganizerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_Tournaments_Venues_VenueId` FOREIGN KEY (`VenueId`) REFERENCES `Venues` (`Id`) ON DELETE SET NULL
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `Imports` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HandId` int NOT NULL,
    `Date` datetime(6) NOT NULL,
    `RatingSystem` varchar(10) NOT NULL,
    `ProfileLink` longtext NOT NULL,
    `OldRating` int NOT NULL,
    `NewRating` int NOT NULL,
    `OldGames` int NOT NULL,
    `NewGames` int NOT NULL,
    `ExternalRating` int NOT NULL,
    `ImportedById` int NULL,
    CONSTRAINT `PK_Imports` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_Imports_Hands_HandId` FOREIGN KEY (`HandId`) REFERENCES `Hands` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_Imports_Players_ImportedById` FOREIGN KEY (`ImportedById`) REFERENCES `Players` (`Id`) ON DELETE SET NULL
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `Games` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `ChatId` int NULL,
    `TelegramTopicId` int NULL,
    `TelegramMessageId` int NULL,
    `SubmitDate` datetime(6) NOT NULL,
    `Player1MessageId` int NULL,
    `Player2MessageId` int NULL,
    `Score1` decimal(3,1) NOT NULL,
    `Score2` decimal(3,1) NOT NULL,
    `ConfirmDate` datetime(6) NULL,
    `RatingDelta1` int NOT NULL,
    `RatingDelta2` int NOT NULL,
    `StartRatingPlayer1` int NOT NULL,
    `StartRatingPlayer2` int NOT NULL,
    `IsQualifying` tinyint(1) NOT NULL,
    `IsQualifyingMultiplierApplied` tinyint(1) NOT NULL,
    `IsConfirmed1` tinyint(1) NOT NULL,
    `IsConfirmed2` tinyint(1) NOT NULL,
    `ExternalTournamentId` int NULL,
    `TournamentId` int NULL,
    `ReminderAttempts` smallint NOT NULL,
    `DiscardedById` int NULL,
    `PlayerHand1Id` int NOT NULL,
    `PlayerHand2Id` int NOT NULL,
    `IsValuable` tinyint(1) AS (`IsConfirmed1` AND `IsConfirmed2` AND `DiscardedById` IS NULL),
    CONSTRAINT `PK_Games` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_Games_Chats_ChatId` FOREIGN KEY (`ChatId`) REFERENCES `Chats` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_Games_ExternalTournaments_ExternalTournamentId` FOREIGN KEY (`ExternalTournamentId`) REFERENCES `ExternalTournaments` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_Games_Hands_PlayerHand1Id` FOREIGN KEY (`PlayerHand1Id`) REFERENCES `Hands` (`Id`) ON DELETE RESTRICT,
    CONSTRAINT `FK_Games_Hands_PlayerHand2Id` FOREIGN KEY (`PlayerHand2Id`) REFERENCES `Hands` (`Id`) ON DELETE RESTRICT,
    CONSTRAINT `FK_Games_Players_DiscardedById` FOREIGN KEY (`DiscardedById`) REFERENCES `Players` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_Games_Tournaments_TournamentId` FOREIGN KEY (`TournamentId`) REFERENCES `Tournaments` (`Id`) ON DELETE SET NULL
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `TournamentCoOrganizers` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `TournamentId` int NOT NULL,
    `PlayerId` int NOT NULL,
    `CanFinish` tinyint(1) NOT NULL,
    `AddedAt` datetime(6) NOT NULL,
    CONSTRAINT `PK_TournamentCoOrganizers` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_TournamentCoOrganizers_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_TournamentCoOrganizers_Tournaments_TournamentId` FOREIGN KEY (`TournamentId`) REFERENCES `Tournaments` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `TournamentParticipants` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `TournamentId` int NOT NULL,
    `PlayerId` int NOT NULL,
    `HandType` int NOT NULL,
    `SeedNumber` int NULL,
    `SeedRating` int NULL,
    `Confirmed` tinyint(1) NOT NULL,
    `Paid` tinyint(1) NOT NULL,
    `RatingDelta` int NULL,
    `Placement` int NULL,
    `RegisteredAt` datetime(6) NOT NULL,
    `RemovedAt` datetime(6) NULL,
    CONSTRAINT `PK_TournamentParticipants` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_TournamentParticipants_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_TournamentParticipants_Tournaments_TournamentId` FOREIGN KEY (`TournamentId`) REFERENCES `Tournaments` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `TournamentRounds` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `TournamentId` int NOT NULL,
    `RoundNumber` int NOT NULL,
    `Deadline` datetime(6) NULL,
    CONSTRAINT `PK_TournamentRounds` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_TournamentRounds_Tournaments_TournamentId` FOREIGN KEY (`TournamentId`) REFERENCES `Tournaments` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `ConfirmationMessageGames` (
    `ConfirmationMessageId` int NOT NULL,
    `GameId` int NOT NULL,
    CONSTRAINT `PK_ConfirmationMessageGames` PRIMARY KEY (`ConfirmationMessageId`, `GameId`),
    CONSTRAINT `FK_ConfirmationMessageGames_ConfirmationMessages_ConfirmationMe~` FOREIGN KEY (`ConfirmationMessageId`) REFERENCES `ConfirmationMessages` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ConfirmationMessageGames_Games_GameId` FOREIGN KEY (`GameId`) REFERENCES `Games` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `TournamentMatches` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `TournamentId` int NOT NULL,
    `Participant1Id` int NULL,
    `Participant2Id` int NULL,
    `Round` int NULL,
    `NextMatchId` int NULL,
    `NextMatchSlot` tinyint unsigned NULL,
    `LoserNextMatchId` int NULL,
    `LoserNextMatchSlot` tinyint unsigned NULL,
    `Bracket` enum('Upper','Lower','ThirdPlace','Final') NOT NULL,
    `PlaceAwarded` tinyint unsigned NULL,
    `TableNumber` tinyint unsigned NULL,
    `Status` enum('Scheduled','Called','Active','InProgress','Completed','Walkover','Cancelled') NOT NULL,
    `SetsToWin` tinyint unsigned NULL,
    `Score1` decimal(3,1) NULL,
    `Score2` decimal(3,1) NULL,
    `SubmittedById` int NULL,
    `ConfirmedById` int NULL,
    `SubmitDate` datetime(6) NULL,
    `ConfirmDate` datetime(6) NULL,
    `IsWalkover` tinyint(1) NOT NULL,
    `WalkoverWinnerId` int NULL,
    `GameId` int NULL,
    `ScheduledAt` datetime(6) NULL,
    `CalledAt` datetime(6) NULL,
    `StartedAt` datetime(6) NULL,
    `EndedAt` datetime(6) NULL,
    `CallAttempts` tinyint unsigned NOT NULL,
    CONSTRAINT `PK_TournamentMatches` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_TournamentMatches_Games_GameId` FOREIGN KEY (`GameId`) REFERENCES `Games` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_TournamentMatches_Players_ConfirmedById` FOREIGN KEY (`ConfirmedById`) REFERENCES `Players` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_TournamentMatches_Players_SubmittedById` FOREIGN KEY (`SubmittedById`) REFERENCES `Players` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_TournamentMatches_TournamentMatches_LoserNextMatchId` FOREIGN KEY (`LoserNextMatchId`) REFERENCES `TournamentMatches` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_TournamentMatches_TournamentMatches_NextMatchId` FOREIGN KEY (`NextMatchId`) REFERENCES `TournamentMatches` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_TournamentMatches_TournamentParticipants_Participant1Id` FOREIGN KEY (`Participant1Id`) REFERENCES `TournamentParticipants` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_TournamentMatches_TournamentParticipants_Participant2Id` FOREIGN KEY (`Participant2Id`) REFERENCES `TournamentParticipants` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_TournamentMatches_TournamentParticipants_WalkoverWinnerId` FOREIGN KEY (`WalkoverWinnerId`) REFERENCES `TournamentParticipants` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_TournamentMatches_Tournaments_TournamentId` FOREIGN KEY (`TournamentId`) REFERENCES `Tournaments` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `TournamentParticipationTokens` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Token` varchar(255) NOT NULL,
    `Expires` datetime(6) NOT NULL,
    `Created` datetime(6) NOT NULL,
    `Used` datetime(6) NULL,
    `PlayerId` int NOT NULL,
    `TournamentId` int NOT NULL,
    `ParticipantId` int NOT NULL,
    CONSTRAINT `PK_TournamentParticipationTokens` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_TournamentParticipationTokens_Players_PlayerId` FOREIGN KEY (`PlayerId`) REFERENCES `Players` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_TournamentParticipationTokens_TournamentParticipants_Partici~` FOREIGN KEY (`ParticipantId`) REFERENCES `TournamentParticipants` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_TournamentParticipationTokens_Tournaments_TournamentId` FOREIGN KEY (`TournamentId`) REFERENCES `Tournaments` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE INDEX `IX_ChatAdmins_AdminsId` ON `ChatAdmins` (`AdminsId`);

CREATE INDEX `IX_Chats_LastMessagePlayerId` ON `Chats` (`LastMessagePlayerId`);

CREATE UNIQUE INDEX `IX_Chats_TelegramChatId` ON `Chats` (`TelegramChatId`);

CREATE INDEX `IX_ConfirmationMessageGames_GameId` ON `ConfirmationMessageGames` (`GameId`);

CREATE INDEX `IX_ConfirmationMessages_PlayerId` ON `ConfirmationMessages` (`PlayerId`);

CREATE INDEX `IX_ConfirmationMessages_TelegramChatId_MessageId` ON `ConfirmationMessages` (`TelegramChatId`, `MessageId`);

CREATE INDEX `IX_Dialogs_PlayerId` ON `Dialogs` (`PlayerId`);

CREATE INDEX `IX_ExceptionLog_PlayerId` ON `ExceptionLog` (`PlayerId`);

CREATE INDEX `IX_ExternalTournaments_ChatId` ON `ExternalTournaments` (`ChatId`);

CREATE INDEX `IX_ExternalTournaments_ImportedById` ON `ExternalTournaments` (`ImportedById`);

CREATE INDEX `IX_ExternalTournaments_RevertedById` ON `ExternalTournaments` (`RevertedById`);

CREATE INDEX `IX_FcmTokens_PlayerId` ON `FcmTokens` (`PlayerId`);

CREATE INDEX `IX_Games_ChatId_TelegramMessageId` ON `Games` (`ChatId`, `TelegramMessageId`);

CREATE INDEX `IX_Games_DiscardedById` ON `Games` (`DiscardedById`);

CREATE INDEX `IX_Games_ExternalTournamentId` ON `Games` (`ExternalTournamentId`);

CREATE INDEX `IX_Games_PlayerHand1Id` ON `Games` (`PlayerHand1Id`);

CREATE INDEX `IX_Games_PlayerHand2Id` ON `Games` (`PlayerHand2Id`);

CREATE INDEX `IX_Games_TournamentId` ON `Games` (`TournamentId`);

CREATE INDEX `IX_Hands_PlayerId` ON `Hands` (`PlayerId`);

CREATE UNIQUE INDEX `IX_IdempotencyKeys_PlayerId_KeyHash` ON `IdempotencyKeys` (`PlayerId`, `KeyHash`);

CREATE INDEX `IX_Images_PlayerId` ON `Images` (`PlayerId`);

CREATE UNIQUE INDEX `IX_Imports_HandId` ON `Imports` (`HandId`);

CREATE INDEX `IX_Imports_ImportedById` ON `Imports` (`ImportedById`);

CREATE INDEX `IX_LoginExchangeTokens_PlayerId` ON `LoginExchangeTokens` (`PlayerId`);

CREATE FULLTEXT INDEX `IX_Players_CustomName_Name_TelegramUsername_RttfUsername` ON `Players` (`CustomName`, `Name`, `TelegramUsername`, `RttfUsername`);

CREATE INDEX `IX_Players_TelegramUserId` ON `Players` (`TelegramUserId`);

CREATE INDEX `IX_PlayersChats_ChatsId` ON `PlayersChats` (`ChatsId`);

CREATE INDEX `IX_PlayerSessions_PlayerId` ON `PlayerSessions` (`PlayerId`);

CREATE INDEX `IX_PlayerSessions_ReplacedBySessionId` ON `PlayerSessions` (`ReplacedBySessionId`);

CREATE INDEX `IX_PrivateMessages_RecipientId` ON `PrivateMessages` (`RecipientId`);

CREATE INDEX `IX_PrivateMessages_SenderId` ON `PrivateMessages` (`SenderId`);

CREATE INDEX `IX_RefreshTokens_PlayerId` ON `RefreshTokens` (`PlayerId`);

CREATE INDEX `IX_RefreshTokens_ReplacedByTokenId` ON `RefreshTokens` (`ReplacedByTokenId`);

CREATE INDEX `IX_SecurityAuditLog_PlayerId` ON `SecurityAuditLog` (`PlayerId`);

CREATE UNIQUE INDEX `IX_StatsSnapshots_Kind_Range` ON `StatsSnapshots` (`Kind`, `Range`);

CREATE INDEX `IX_TelegramTokens_PlayerId` ON `TelegramTokens` (`PlayerId`);

CREATE INDEX `IX_TournamentCoOrganizers_PlayerId` ON `TournamentCoOrganizers` (`PlayerId`);

CREATE INDEX `IX_TournamentCoOrganizers_TournamentId` ON `TournamentCoOrganizers` (`TournamentId`);

CREATE INDEX `IX_TournamentMatches_ConfirmedById` ON `TournamentMatches` (`ConfirmedById`);

CREATE INDEX `IX_TournamentMatches_GameId` ON `TournamentMatches` (`GameId`);

CREATE INDEX `IX_TournamentMatches_LoserNextMatchId` ON `TournamentMatches` (`LoserNextMatchId`);

CREATE INDEX `IX_TournamentMatches_NextMatchId` ON `TournamentMatches` (`NextMatchId`);

CREATE INDEX `IX_TournamentMatches_Participant1Id` ON `TournamentMatches` (`Participant1Id`);

CREATE INDEX `IX_TournamentMatches_Participant2Id` ON `TournamentMatches` (`Participant2Id`);

CREATE INDEX `IX_TournamentMatches_SubmittedById` ON `TournamentMatches` (`SubmittedById`);

CREATE INDEX `IX_TournamentMatches_TournamentId` ON `TournamentMatches` (`TournamentId`);

CREATE INDEX `IX_TournamentMatches_WalkoverWinnerId` ON `TournamentMatches` (`WalkoverWinnerId`);

CREATE INDEX `IX_TournamentParticipants_PlayerId` ON `TournamentParticipants` (`PlayerId`);

CREATE INDEX `IX_TournamentParticipants_TournamentId` ON `TournamentParticipants` (`TournamentId`);

CREATE INDEX `IX_TournamentParticipationTokens_ParticipantId` ON `TournamentParticipationTokens` (`ParticipantId`);

CREATE INDEX `IX_TournamentParticipationTokens_PlayerId` ON `TournamentParticipationTokens` (`PlayerId`);

CREATE INDEX `IX_TournamentParticipationTokens_TournamentId` ON `TournamentParticipationTokens` (`TournamentId`);

CREATE INDEX `IX_TournamentRounds_TournamentId` ON `TournamentRounds` (`TournamentId`);

CREATE INDEX `IX_Tournaments_ChatId` ON `Tournaments` (`ChatId`);

CREATE INDEX `IX_Tournaments_OrganizerId` ON `Tournaments` (`OrganizerId`);

CREATE INDEX `IX_Tournaments_VenueId` ON `Tournaments` (`VenueId`);
