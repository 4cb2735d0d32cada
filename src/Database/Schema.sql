CREATE TABLE Opportunity (
    CVid uniqueidentifier NOT NULL PRIMARY KEY,
    CVname nvarchar(255),
    CVexpiryDate datetime,
    CVstage uniqueidentifier,
    CVtype uniqueidentifier,
    CVownerId uniqueidentifier,
    CVsaleAmount float,
    CVcurrency uniqueidentifier,
    CVcampaignId uniqueidentifier,
    CVcomment nvarchar(4000),
    CVprobability int,
    CVclassification int,
    CVinvoice nvarchar(255),
    CVindexUpdate nvarchar(50),
    CVtimestamp datetime,
    CVisRemoved bit NOT NULL
);

CREATE TABLE OpportunityAssignee (
    CVid uniqueidentifier NOT NULL PRIMARY KEY,
    CVopportunityId uniqueidentifier,
    CVuserId uniqueidentifier,
    CVisRemoved bit NOT NULL
);

CREATE TABLE OpportunityProperty (
    CVid uniqueidentifier NOT NULL PRIMARY KEY,
    CVname nvarchar(255),
    CVpropertyType nvarchar(50),
    CVorder int,
    CVisCompletedWon bit,
    CVisCompletedLost bit,
    CVisRemoved bit NOT NULL
);

CREATE TABLE Currency (
    CVid uniqueidentifier NOT NULL PRIMARY KEY,
    CVisDefault bit,
    CVisRemoved bit NOT NULL
);

CREATE TABLE Quote (
    CVid uniqueidentifier NOT NULL PRIMARY KEY,
    CVopportunityId uniqueidentifier,
    CVisRemoved bit NOT NULL
);

CREATE TABLE ItemRelation (
    CVid uniqueidentifier NOT NULL PRIMARY KEY,
    CVleftType nvarchar(50),
    CVleftId uniqueidentifier,
    CVrightType nvarchar(50),
    CVrightId uniqueidentifier,
    CVisRemoved bit NOT NULL
);

CREATE TABLE SharedEntity (
    CVid uniqueidentifier NOT NULL PRIMARY KEY,
    CVuserId uniqueidentifier,
    CVentityType nvarchar(50),
    CVentityId uniqueidentifier,
    CVisRemoved bit NOT NULL
);
