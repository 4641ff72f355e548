-- Stand-in for the Creatio CRM database that the BpmOnline package (Talneren.Loyalty.BpmOnline) reads and writes: Creatio's own tables and the
-- package's Smr* entities in their plainest form, with the lookup rows the package's Constants name.
-- A uuid column "XId" is the lookup column "X" (the Terrasoft stand-in's convention); its foreign key names the table.
-- The host runs this file at every start: it only creates what is missing.

CREATE TABLE IF NOT EXISTS "SysCulture" ("Id" uuid PRIMARY KEY, "Name" text, "Default" boolean NOT NULL DEFAULT false);
CREATE TABLE IF NOT EXISTS "SysSettings" ("Code" text PRIMARY KEY, "Value" text);
CREATE TABLE IF NOT EXISTS "SysAdminOperation" ("Id" uuid PRIMARY KEY, "Code" text, "Name" text);
CREATE TABLE IF NOT EXISTS "SysAdminOperationGrantee" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "SysAdminOperationId" uuid REFERENCES "SysAdminOperation"("Id"), "SysAdminUnitId" uuid, "CanExecute" boolean NOT NULL DEFAULT false);
CREATE TABLE IF NOT EXISTS "SocialMessage" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "EntitySchemaUId" uuid, "EntityId" uuid,
    "CreatedById" uuid, "ModifiedById" uuid, "Message" text, "CreatedOn" timestamp DEFAULT now());
CREATE TABLE IF NOT EXISTS "Reminding" ("Id" uuid PRIMARY KEY, "SubjectCaption" text, "Description" text, "ContactId" uuid, "AuthorId" uuid,
    "RemindTime" timestamp, "SysEntitySchemaId" uuid, "NotificationTypeId" uuid, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "ExcelImportLog" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "Name" text, "MessageText" text, "StackTrace" text);
CREATE TABLE IF NOT EXISTS "IntegrationLog" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "Description" text);

CREATE TABLE IF NOT EXISTS "Gender" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "AddressType" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "Country" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "City" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrBrand" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text, "MoneyToBonusPointRatio" double precision,
    "NeedSendSmsFromCashBox" boolean NOT NULL DEFAULT false, "CashBoxSmsSenderName" text, "CashBoxSmsTemplate" text,
    "PersonalAreaSmsSenderName" text, "PersonalAreaSmsTemplate" text,
    "IsUnsubscribedAllEmailMailingsExceptService" boolean NOT NULL DEFAULT false, "IsUnsubscribedAllSMSMailingsExceptService" boolean NOT NULL DEFAULT false,
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrShop" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text, "Description" text, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrCashdesk" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text, "ShopId" uuid REFERENCES "SmrShop"("Id"),
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
-- RFM segments: a contact is in the one whose [From, Before) holds its value.
CREATE TABLE IF NOT EXISTS "SmrRecencySegment" ("Id" uuid PRIMARY KEY, "Name" text, "From" integer NOT NULL DEFAULT 0,
    "Before" integer NOT NULL DEFAULT 0, "Quantity" integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS "SmrFrequencySegment" ("Id" uuid PRIMARY KEY, "Name" text, "From" integer NOT NULL DEFAULT 0,
    "Before" integer NOT NULL DEFAULT 0, "Quantity" integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS "SmrMonetarySegment" ("Id" uuid PRIMARY KEY, "Name" text, "From" numeric NOT NULL DEFAULT 0,
    "Before" numeric NOT NULL DEFAULT 0, "Quantity" integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS "Contact" ("Id" uuid PRIMARY KEY, "Name" text, "GivenName" text, "Surname" text, "MiddleName" text,
    "Email" text, "MobilePhone" text, "BirthDate" timestamp, "GenderId" uuid REFERENCES "Gender"("Id"), "Address" text,
    "AddressTypeId" uuid REFERENCES "AddressType"("Id"), "CountryId" uuid REFERENCES "Country"("Id"), "CityId" uuid REFERENCES "City"("Id"),
    "BrandId" uuid REFERENCES "SmrBrand"("Id"), "SmrRegistrationDate" timestamp, "SmrRegistrationPlaceId" uuid REFERENCES "SmrShop"("Id"),
    "DoNotUseEmail" boolean NOT NULL DEFAULT false, "DoNotUseSms" boolean NOT NULL DEFAULT false, "PhoneConfirmed" boolean NOT NULL DEFAULT false,
    "LastPurchaseId" uuid, "InvitedByContactId" uuid REFERENCES "Contact"("Id"),
    "SmrRecency" integer NOT NULL DEFAULT 0, "SmrFrequency" integer NOT NULL DEFAULT 0, "SmrMonetary" numeric NOT NULL DEFAULT 0,
    "SmrRecencySegmentId" uuid REFERENCES "SmrRecencySegment"("Id"), "SmrFrequencySegmentId" uuid REFERENCES "SmrFrequencySegment"("Id"),
    "SmrMonetarySegmentId" uuid REFERENCES "SmrMonetarySegment"("Id"),
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrContactColumn" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "Name" text);
CREATE TABLE IF NOT EXISTS "SmrExternalContactId" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "ContactId" uuid REFERENCES "Contact"("Id"),
    "Name" text, "Value" text);
CREATE TABLE IF NOT EXISTS "SmrCardState" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrCard" ("Id" uuid PRIMARY KEY, "Number" text, "ContactId" uuid REFERENCES "Contact"("Id"),
    "StateId" uuid REFERENCES "SmrCardState"("Id"), "IsMain" boolean NOT NULL DEFAULT false, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrBlackListItem" ("Id" uuid PRIMARY KEY, "Communication" text, "CreatedOn" timestamp, "ModifiedOn" timestamp);

CREATE TABLE IF NOT EXISTS "Product" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "Pricelist" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "ProductPrice" ("Id" uuid PRIMARY KEY, "PriceListId" uuid REFERENCES "Pricelist"("Id"),
    "ProductId" uuid REFERENCES "Product"("Id"), "Price" numeric, "IsSent" boolean NOT NULL DEFAULT false, "CreatedOn" timestamp, "ModifiedOn" timestamp);

CREATE TABLE IF NOT EXISTS "SmrBonusType" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text, "CanRefund" boolean NOT NULL DEFAULT false,
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrBonusMovementOperation" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SysSmrBonusMovementOperationLcz" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "RecordId" uuid REFERENCES "SmrBonusMovementOperation"("Id"), "SysCultureId" uuid REFERENCES "SysCulture"("Id"), "Name" text);
CREATE TABLE IF NOT EXISTS "SmrBonusSource" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "Campaign" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrBonusMovement" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "Name" text, "ContactId" uuid REFERENCES "Contact"("Id"),
    "TypeId" uuid REFERENCES "SmrBonusType"("Id"), "MovementOperationId" uuid REFERENCES "SmrBonusMovementOperation"("Id"),
    "SourceId" uuid REFERENCES "SmrBonusSource"("Id"), "PurchaseId" uuid, "PromotionId" uuid,
    "CampaignId" uuid REFERENCES "Campaign"("Id"), "Amount" numeric,
    "StartDate" timestamp, "FinishDate" timestamp, "ExpenseDate" timestamp, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrBonusBalance" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "ContactId" uuid REFERENCES "Contact"("Id"),
    "TypeId" uuid REFERENCES "SmrBonusType"("Id"), "CurrentAmount" numeric, "TotalAmount" numeric);

CREATE TABLE IF NOT EXISTS "SmrPurchaseStatus" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrPaymentForm" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text, "IsBonusPaymentAllowed" boolean NOT NULL DEFAULT true);
CREATE TABLE IF NOT EXISTS "SmrDeliveryMethod" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrPaymentMethod" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrDiscountType" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrPurchase" ("Id" uuid PRIMARY KEY, "ExternalId" text, "Number" text, "Date" timestamp, "CompleteDate" timestamp,
    "ContactId" uuid REFERENCES "Contact"("Id"), "ShopId" uuid REFERENCES "SmrShop"("Id"), "CashdeskId" uuid,
    "Total" numeric NOT NULL DEFAULT 0, "TotalWithoutDiscounts" numeric, "TotalPaid" numeric, "StatusId" uuid REFERENCES "SmrPurchaseStatus"("Id"),
    "PaymentFormId" uuid REFERENCES "SmrPaymentForm"("Id"), "DeliveryMethodId" uuid REFERENCES "SmrDeliveryMethod"("Id"),
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrProductInPurchase" ("Id" uuid PRIMARY KEY, "SmrPurchaseId" uuid REFERENCES "SmrPurchase"("Id") ON DELETE CASCADE,
    "ProductId" uuid REFERENCES "Product"("Id"), "Price" numeric, "Quantity" numeric, "Amount" numeric, "Discount" numeric,
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrDiscountInPurchaseProduct" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "ProductInPurchaseId" uuid REFERENCES "SmrProductInPurchase"("Id") ON DELETE CASCADE, "Discount" numeric,
    "DiscountTypeId" uuid REFERENCES "SmrDiscountType"("Id"), "PromotionId" uuid, "PromoCodeId" uuid);
CREATE TABLE IF NOT EXISTS "SmrPaymentInPurchase" ("Id" uuid PRIMARY KEY, "SmrPurchaseId" uuid REFERENCES "SmrPurchase"("Id") ON DELETE CASCADE,
    "PaymentMethodId" uuid REFERENCES "SmrPaymentMethod"("Id"), "Amount" numeric, "BonusTypeId" uuid REFERENCES "SmrBonusType"("Id"),
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrPromocodeInPurchase" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "PurchaseId" uuid, "PromocodeId" uuid);
CREATE TABLE IF NOT EXISTS "SmrRefund" ("Id" uuid PRIMARY KEY, "SmrPurchaseId" uuid REFERENCES "SmrPurchase"("Id"), "Number" text,
    "SmrRefundDate" timestamp, "ShopId" uuid REFERENCES "SmrShop"("Id"), "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrProductInRefund" ("Id" uuid PRIMARY KEY, "SmrRefundId" uuid REFERENCES "SmrRefund"("Id"),
    "ProductId" uuid REFERENCES "Product"("Id"), "Price" numeric, "Quantity" numeric, "Amount" numeric, "CreatedOn" timestamp, "ModifiedOn" timestamp);

CREATE TABLE IF NOT EXISTS "SmrPromoStatus" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrBenefitType" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrPromotionGroup" ("Id" uuid PRIMARY KEY, "Name" text, "GroupId" uuid REFERENCES "SmrPromotionGroup"("Id"),
    "Priority" integer NOT NULL DEFAULT 0, "Data" text, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrPromotion" ("Id" uuid PRIMARY KEY, "Name" text, "StatusId" uuid REFERENCES "SmrPromoStatus"("Id"),
    "GroupId" uuid REFERENCES "SmrPromotionGroup"("Id"), "Priority" integer NOT NULL DEFAULT 0, "StartDate" timestamp, "FinishDate" timestamp,
    "StartTime" interval, "FinishTime" interval, "Description" text, "PaymentForms" text, "DeliveryMethods" text, "Monday" boolean NOT NULL DEFAULT false, "Tuesday" boolean NOT NULL DEFAULT false,
    "Wednesday" boolean NOT NULL DEFAULT false, "Thursday" boolean NOT NULL DEFAULT false, "Friday" boolean NOT NULL DEFAULT false,
    "Saturday" boolean NOT NULL DEFAULT false, "Sunday" boolean NOT NULL DEFAULT false, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrPurchaseBenefit" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "PromoId" uuid, "Data" text);
CREATE TABLE IF NOT EXISTS "SmrPromocodePool" ("Id" uuid PRIMARY KEY, "Name" text, "CodePattern" text, "IsLimitValidity" boolean NOT NULL DEFAULT false,
    "MaxCodesAmount" integer NOT NULL DEFAULT 0, "ValidityOfPromocodes" integer NOT NULL DEFAULT 0, "CanUseManyTimes" boolean NOT NULL DEFAULT false, "IsReferral" boolean NOT NULL DEFAULT false,
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrPromocodePoolInPromo" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "PromoId" uuid, "PoolId" uuid);
CREATE TABLE IF NOT EXISTS "SmrAchievement" ("Id" uuid PRIMARY KEY, "Name" text, "BonusTypeId" uuid REFERENCES "SmrBonusType"("Id"),
    "StartDate" timestamp, "FinishDate" timestamp);
CREATE TABLE IF NOT EXISTS "SmrAchievementLevel" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "AchievementId" uuid REFERENCES "SmrAchievement"("Id"),
    "BonusAmount" numeric, "PromocodesPoolId" uuid REFERENCES "SmrPromocodePool"("Id"));
CREATE TABLE IF NOT EXISTS "SmrPromocode" ("Id" uuid PRIMARY KEY, "Code" text, "ContactId" uuid REFERENCES "Contact"("Id"),
    "PoolId" uuid REFERENCES "SmrPromocodePool"("Id"), "AchievementId" uuid, "StartDate" timestamp, "FinishDate" timestamp,
    "IsUsed" boolean NOT NULL DEFAULT false, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrPromoter" ("Id" uuid PRIMARY KEY, "Login" text, "Password" text, "SmrShopId" uuid REFERENCES "SmrShop"("Id"),
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrReferralProgram" ("Id" uuid PRIMARY KEY, "Name" text, "BeginDate" timestamp, "EndDate" timestamp,
    "ReferralPoolPromoId" uuid, "StatusId" uuid, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "PromotionFrom" ("Id" uuid PRIMARY KEY, "PromoId" uuid REFERENCES "SmrReferralProgram"("Id") ON DELETE CASCADE,
    "Data" text, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "PromotionTo" ("Id" uuid PRIMARY KEY, "PromoId" uuid REFERENCES "SmrReferralProgram"("Id") ON DELETE CASCADE,
    "Data" text, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrInvitedByReferralProgram" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "ContactId" uuid, "InvitingContactId" uuid,
    "RegistrationDate" timestamp, "ReferralProgramId" uuid);

CREATE TABLE IF NOT EXISTS "BulkEmailType" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "BulkEmailSubsStatus" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrSubscriptionChannel" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "SmrSubscriptionSource" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text);
CREATE TABLE IF NOT EXISTS "SmrSubscriptionCategory" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text);
CREATE TABLE IF NOT EXISTS "SmrUnsubscribeReason" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text, "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "BulkEmailSubscription" ("Id" uuid PRIMARY KEY, "ContactId" uuid REFERENCES "Contact"("Id"),
    "SmrSubscriptionChannelId" uuid REFERENCES "SmrSubscriptionChannel"("Id"), "BulkEmailTypeId" uuid REFERENCES "BulkEmailType"("Id"),
    "BulkEmailSubsStatusId" uuid REFERENCES "BulkEmailSubsStatus"("Id"), "SmrSubscriptionSourceId" uuid REFERENCES "SmrSubscriptionSource"("Id"),
    "SmrSubscriptionCategoryId" uuid REFERENCES "SmrSubscriptionCategory"("Id"), "SmrUnsubscribeReasonId" uuid REFERENCES "SmrUnsubscribeReason"("Id"),
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SmrSubscription" ("Id" uuid PRIMARY KEY, "SmrContactId" uuid REFERENCES "Contact"("Id"),
    "SmrChannelId" uuid REFERENCES "SmrSubscriptionChannel"("Id"), "SmrTypeId" uuid REFERENCES "BulkEmailType"("Id"),
    "SmrStatusId" uuid REFERENCES "BulkEmailSubsStatus"("Id"), "SmrSourceId" uuid REFERENCES "SmrSubscriptionSource"("Id"),
    "SmrCategoryId" uuid REFERENCES "SmrSubscriptionCategory"("Id"), "SmrUnsubscribeReasonId" uuid REFERENCES "SmrUnsubscribeReason"("Id"),
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SiteEventType" ("Id" uuid PRIMARY KEY, "Name" text, "Code" text, "IsActive" boolean NOT NULL DEFAULT true,
    "CreatedOn" timestamp, "ModifiedOn" timestamp);
CREATE TABLE IF NOT EXISTS "SiteEvent" ("Id" uuid PRIMARY KEY, "SiteEventTypeId" uuid REFERENCES "SiteEventType"("Id"), "EventDate" timestamp,
    "ContactId" uuid REFERENCES "Contact"("Id"), "SmrData" text, "SmrShopId" uuid REFERENCES "SmrShop"("Id"), "CreatedOn" timestamp, "ModifiedOn" timestamp);

-- A contact's last purchase (the purchase table refers to Contact, so the key is added once both exist).
DO $$ BEGIN
    ALTER TABLE "Contact" ADD CONSTRAINT "FK_Contact_LastPurchase" FOREIGN KEY ("LastPurchaseId") REFERENCES "SmrPurchase"("Id");
EXCEPTION WHEN duplicate_object THEN NULL; END $$;

-- Folders (segments): a dynamic folder keeps its filter in SearchData, a static one its members in {Schema}InFolder.
CREATE TABLE IF NOT EXISTS "FolderType" ("Id" uuid PRIMARY KEY, "Name" text);
CREATE TABLE IF NOT EXISTS "ContactFolder" ("Id" uuid PRIMARY KEY, "Name" text, "SearchData" bytea, "FolderTypeId" uuid REFERENCES "FolderType"("Id"));
CREATE TABLE IF NOT EXISTS "ContactInFolder" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "FolderId" uuid, "ContactId" uuid);
CREATE TABLE IF NOT EXISTS "SmrShopFolder" ("Id" uuid PRIMARY KEY, "Name" text, "SearchData" bytea, "FolderTypeId" uuid REFERENCES "FolderType"("Id"));
CREATE TABLE IF NOT EXISTS "SmrShopInFolder" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "FolderId" uuid, "SmrShopId" uuid);
CREATE TABLE IF NOT EXISTS "ProductFolder" ("Id" uuid PRIMARY KEY, "Name" text, "SearchData" bytea, "FolderTypeId" uuid REFERENCES "FolderType"("Id"));
CREATE TABLE IF NOT EXISTS "ProductInFolder" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "FolderId" uuid, "ProductId" uuid);
CREATE TABLE IF NOT EXISTS "SmrContactSegment" ("Id" uuid, "SegmentId" uuid);
CREATE TABLE IF NOT EXISTS "SmrShopSegment" ("Id" uuid, "SegmentId" uuid);
CREATE TABLE IF NOT EXISTS "SmrProductSegment" ("Id" uuid, "SegmentId" uuid);
CREATE TABLE IF NOT EXISTS "SmrContactSegmentInPromo" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "PromoId" uuid, "GroupId" uuid);
CREATE TABLE IF NOT EXISTS "SmrShopSegmentInPromo" ("Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(), "PromoId" uuid, "GroupId" uuid, "ShopId" uuid);

-- The package's outbox, its failed incoming events and its settings.
CREATE TABLE IF NOT EXISTS "SmrEventLog" ("id" bigserial PRIMARY KEY, "type" text, "event" text);
CREATE TABLE IF NOT EXISTS "SmrEventErrorLog" ("Id" bigserial PRIMARY KEY, "RecordId" uuid, "Type" text, "Body" text);
CREATE TABLE IF NOT EXISTS "SmrProcessingSettings" ("Id" uuid PRIMARY KEY, "RabbitMqHost" text, "RabbitMqUser" text, "RabbitMqPassword" text,
    "RabbitMqVirtualHost" text, "RabbitMqExchangeName" text, "RabbitMqQueueName" text, "ProcessingUrl" text, "AuthToken" text);

-- Lookup rows named by the package's Constants.
INSERT INTO "SmrBrand" ("Id", "Name", "Code") VALUES ('fa2e8409-c20e-464b-a034-16024a39a3d7', 'Default', 'default') ON CONFLICT DO NOTHING;
INSERT INTO "SysCulture" VALUES ('a5420246-0a8e-e111-84a3-00155d054c03', 'ru-RU', true) ON CONFLICT DO NOTHING;
INSERT INTO "SysAdminOperation" VALUES ('3f1e9a50-5d6c-4a51-9a6e-6b1c2a0f7c11', 'CanStartPromotion', 'Can start promotion') ON CONFLICT DO NOTHING;
INSERT INTO "Gender" VALUES ('eeac42ee-65b6-df11-831a-001d60e938c6', 'Male'), ('fc2483f8-65b6-df11-831a-001d60e938c6', 'Female') ON CONFLICT DO NOTHING;
INSERT INTO "AddressType" VALUES ('760bf68c-4b6e-df11-b988-001d60e938c6', 'Shipping') ON CONFLICT DO NOTHING;
INSERT INTO "SmrCardState" VALUES ('4058fc82-dd15-471e-8990-a4c01941bff2', 'New'), ('ef6e31f0-1897-46de-a32a-3dc95051a719', 'Activated'),
    ('5cafd033-d179-4d4f-9f7e-bd5244b56f43', 'Blocked') ON CONFLICT DO NOTHING;
INSERT INTO "SmrBonusType" ("Id", "Name", "Code", "CanRefund") VALUES ('68a2d90c-a55d-4921-a0d6-562202d3810d', 'Main', 'main', true) ON CONFLICT DO NOTHING;
INSERT INTO "SmrBonusMovementOperation" VALUES ('62463564-5f9d-4b6c-800a-3d9ded9ec60d', 'Списание'),
    ('3fd051ee-101b-4b01-834c-517999bab26d', 'Начисление') ON CONFLICT DO NOTHING;
INSERT INTO "SmrBonusSource" VALUES ('1e65eabf-78ba-4ccf-989a-030c42db15ab', 'Manually'), ('144a96c4-4b8a-4d5d-8301-9124e751f54b', 'Campaign'),
    ('6e520125-5fe1-4c70-967c-a6535ae7e892', 'Purchase'), ('0d18c66f-4337-45d5-a7ec-eeb9d45eaef0', 'ReferralProgram') ON CONFLICT DO NOTHING;
INSERT INTO "SmrPurchaseStatus" VALUES ('28c54ed8-239b-4cf2-80c1-39647dece561', 'New'), ('9e2dcd7d-57a2-4630-8a45-ecd7cc3128f2', 'PartiallyPaid'),
    ('73d7ce37-5660-456a-b32d-26634e23cbfd', 'Completed'), ('e75fe6eb-bf00-4025-bb96-e5c17708d69d', 'Canceled') ON CONFLICT DO NOTHING;
INSERT INTO "SmrPaymentForm" ("Id", "Name", "Code") VALUES ('92d75f85-32b3-4b66-886d-bddfedc78b68', 'FullPayment', 'FullPayment'),
    ('628fe34d-17c5-4e46-b9b7-aa246e6b8cbb', 'Credit', 'Credit'), ('ddbafd6c-4e8d-43e6-b983-889fe3240ac6', 'InstallmentPlan', 'InstallmentPlan') ON CONFLICT DO NOTHING;
INSERT INTO "SmrDeliveryMethod" VALUES ('c03b3c55-673e-487c-8e07-b39e5942d1de', 'Pickup'), ('8f25cc93-0530-4309-a010-3d42fb8993ad', 'Courier'),
    ('dbcc33b9-a178-4070-a6f8-1e23190000d4', 'TransportCompany') ON CONFLICT DO NOTHING;
INSERT INTO "SmrPaymentMethod" VALUES ('28dd43fe-6f46-4095-9f34-169ac10c1ea9', 'Bonuses'), ('3bb53f76-1943-41ba-a3c5-3de0bd648c13', 'Cash'),
    ('05c0af23-caf3-46c3-9ac4-f58561cda9ee', 'CreditCard'), ('d11edddc-74d2-4fa7-96e0-bba984f825ff', 'GiftCard'),
    ('abf561a2-56e0-4df5-9b19-739709058d87', 'PromoGiftCard'), ('7eaba902-da21-4e61-8c87-91d56e369971', 'PaymentOrder') ON CONFLICT DO NOTHING;
INSERT INTO "SmrDiscountType" VALUES ('10cb975e-ef6f-4130-ae71-7e5bc1baa942', 'Promotion'), ('085bb665-81fd-4808-9ac6-66ef5c38a497', 'SpentBonus') ON CONFLICT DO NOTHING;
INSERT INTO "SmrPromoStatus" VALUES ('248a2c40-4301-4896-8d90-a349a7c4a832', 'Draft'), ('d1eab17e-292c-4acd-81bb-0ff7bdfbc358', 'Launching'),
    ('1fc574d2-6721-4d62-8b6a-c6b4b03c0c45', 'Launched'), ('f8475255-221c-463d-9bfe-7849aaee1dad', 'Stopped'),
    ('ee6979fd-7fb6-4235-80a7-d13ac1cd8372', 'Completed') ON CONFLICT DO NOTHING;
INSERT INTO "SmrBenefitType" VALUES ('c1e9e4d5-fbc8-47d0-af3c-fa765111c156', 'Discount'), ('e77a40d1-5770-4efd-8357-896806fd553e', 'Bonus'),
    ('d3e148a3-7cb1-4f04-af8a-c8dfa7962da7', 'AllowBonusPayment') ON CONFLICT DO NOTHING;
INSERT INTO "SmrPromotionGroup" ("Id", "Name") VALUES ('9b44380d-dab2-4e5b-a3c7-9f5cf9d9bee8', 'Root') ON CONFLICT DO NOTHING;
INSERT INTO "BulkEmailType" ("Id", "Name", "Code") VALUES ('977b988a-9e3d-47da-b818-6b5e5dae0281', 'Newsletter', 'newsletter'),
    ('bb1324d5-c18a-473a-8515-b65309f70ee2', 'InformationMaterial', 'information'), ('939d089b-0243-4f3e-8d05-7829a67dfcf0', 'Trigger', 'trigger'),
    ('6c002e5f-7a13-44fe-aba0-be39fdf63351', 'Promo', 'promo'), ('faf9517f-abce-45b5-88e9-d7da928be616', 'Service', 'service') ON CONFLICT DO NOTHING;
INSERT INTO "SmrSubscriptionChannel" VALUES ('900eb835-3503-42f2-ac85-a0322acec8bd', 'Email'), ('b69d6c11-fc63-4d55-a559-7a4cc419f27d', 'Sms'),
    ('f6c4a36c-3d2b-450d-9618-fd70bd91678e', 'Push'), ('8e892ae5-6523-434d-a73e-a47e2208a8d9', 'Viber'),
    ('97b3c342-9017-47c6-9319-54a56233cadd', 'Telegram') ON CONFLICT DO NOTHING;
INSERT INTO "BulkEmailSubsStatus" VALUES ('1a5cd9b8-b999-4b65-b8a8-bd3168792128', 'Subscribed'), ('c8947f80-a374-412a-bbc8-ea9068a8b78e', 'Unsubscribed'),
    ('b320ee5f-f3d1-4d30-ae61-eb4c77b23432', 'NeedConfirmation') ON CONFLICT DO NOTHING;
INSERT INTO "FolderType" VALUES ('65ca0946-0084-4874-b117-c13199af3b95', 'Dynamic'), ('9dc5f6e6-2a61-4de8-a059-de30f4e74f24', 'Static') ON CONFLICT DO NOTHING;
