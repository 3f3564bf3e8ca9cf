CREATE TABLE "File" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_File" PRIMARY KEY,
    "DateCreated" TEXT NOT NULL,
    "AccountId" TEXT NOT NULL,
    "EnvironmentId" TEXT NOT NULL,
    "Name" TEXT NULL,
    "Status" INTEGER NOT NULL,
    "UserId" TEXT NOT NULL,
    "FolderId" TEXT NOT NULL,
    "RecordId" TEXT NOT NULL,
    "LocationPath" TEXT NULL,
    "EnvironmentName" TEXT NULL
);

CREATE INDEX "IX_File_AccountId" ON "File" ("AccountId");

CREATE INDEX "IX_File_AccountId_EnvironmentId" ON "File" ("AccountId", "EnvironmentId");

CREATE TABLE "UserPreference" (
    "UserId" TEXT NOT NULL CONSTRAINT "PK_UserPreference" PRIMARY KEY,
    "AccountId" TEXT NOT NULL,
    "CurrentEnvironmentId" TEXT NOT NULL
);
