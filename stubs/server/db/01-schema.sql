-- Stand-in for the voice-mail server's directory database: one table per vw_* view the program reads, Informix-like types.
CREATE FUNCTION fn_tolower(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT lower($1)';

CREATE TABLE vw_LocalVMS (ObjectID varchar(36), DisplayName varchar(64), Version varchar(32));
CREATE TABLE vw_LocationVMS (ObjectID varchar(36), DisplayName varchar(64), DTMFAccessID varchar(40));
CREATE TABLE vw_LicenseCount (TagName varchar(64), count integer, "limit" integer);
CREATE TABLE vw_Configuration (FullName varchar(128), Value varchar(255), Type smallint, UserSetting smallint);
CREATE TABLE vw_Timezone (TimezoneID integer, TzName varchar(64), LocalizationKey integer);
CREATE TABLE vw_Tenant (ObjectID varchar(36), Alias varchar(64), SmtpDomain varchar(128), Description varchar(128),
  AttributeType smallint, AttributeObjectID varchar(36));
CREATE TABLE vw_TenantAttributeMapping (ObjectID varchar(36), TenantObjectID varchar(36), AttributeType smallint, AttributeObjectID varchar(36));
CREATE TABLE vw_Partition (ObjectID varchar(36), Name varchar(64), Description varchar(128));
CREATE TABLE vw_SearchSpace (ObjectID varchar(36), Name varchar(64), Description varchar(128));
CREATE TABLE vw_SearchSpaceMember (SearchSpaceObjectID varchar(36), PartitionObjectID varchar(36), SortOrder integer);
CREATE TABLE vw_MediaSwitch (ObjectID varchar(36), DisplayName varchar(64));
CREATE TABLE vw_RestrictionTable (ObjectID varchar(36), DisplayName varchar(64), DefaultBlocked smallint, MaxDigits integer, MinDigits integer);
CREATE TABLE vw_RestrictionPattern (RestrictionTableObjectID varchar(36), NumberPattern varchar(40), Blocked smallint, SequenceNumber integer);
CREATE TABLE vw_COS (ObjectID varchar(36), DisplayName varchar(64), LocationObjectID varchar(36),
  FaxRestrictionObjectID varchar(36), OutcallRestrictionObjectID varchar(36), XferRestrictionObjectID varchar(36),
  AccessAdvancedUserFeatures smallint, AccessCallRoutingRules smallint, AccessFaxMail smallint, AccessIMAP smallint,
  AccessLiveReply smallint, AccessOutsideLiveReply smallint, AccessTts smallint, AccessUnifiedClient smallint, AccessVmi smallint,
  AccessVui smallint, CallHoldAvailable smallint, CallScreenAvailable smallint, CanRecordName smallint, CanSendToPublicDl smallint,
  EnableEnhancedSecurity smallint, ImapCanFetchMessageBody smallint, ImapCanFetchPrivateMessageBody smallint,
  ListInDirectoryStatus smallint, MaxGreetingLength integer, MaxMembersPVL integer, MaxMsgLength integer, MaxNameLength integer,
  MaxPrivateDlists integer, MovetoDeleteFolder smallint, PersonalAdministrator smallint, ReadOnly smallint,
  RequireSecureMessages smallint, SendBroadcastMessage smallint, UaAlternateExtensionAccess smallint, Undeletable smallint,
  UpdateBroadcastMessage smallint, WarnIntervalMsgEnd integer, WarnMinMsgLength integer, AccessSTT smallint,
  AutoAlternateExtension smallint, EnableSTTSecureMessage smallint, MessagePlaybackRestriction smallint, SttType smallint,
  EnableVideoMessaging smallint, OutsideCallers smallint, PlaybackMessageAndGreetings smallint, PromptForVideoVsAudio smallint,
  RecordMessage smallint);
CREATE TABLE vw_CredentialPolicy (ObjectID varchar(36), DisplayName varchar(64), LocationObjectID varchar(36), ExpiryWarningDays integer,
  TrivialCredChecking smallint, HackResetTime integer, LockoutDuration integer, MaxDays integer, MaxHacks integer, MinDuration integer,
  MinLength integer, PrevCredCount integer, ExpiryWarningInterval integer, WarningFlag smallint);
CREATE TABLE vw_ScheduleSet (ObjectID varchar(36), DisplayName varchar(64), Owner_LocationObjectID varchar(36),
  Owner_PersonalRuleSetObjectID varchar(36), Owner_SubscriberObjectID varchar(36), TenantObjectID varchar(36));
CREATE TABLE vw_Schedule (ObjectID varchar(36), DisplayName varchar(64), IsHoliday smallint, StartDate timestamp, EndDate timestamp,
  Owner_LocationObjectID varchar(36), Owner_PersonalRuleSetObjectID varchar(36), Owner_SubscriberObjectID varchar(36));
CREATE TABLE vw_ScheduleDetail (ObjectID varchar(36), ScheduleObjectID varchar(36), Subject varchar(64), StartTime integer, EndTime integer,
  StartDate timestamp, EndDate timestamp, IsActiveMonday smallint, IsActiveTuesday smallint, IsActiveWednesday smallint,
  IsActiveThursday smallint, IsActiveFriday smallint, IsActiveSaturday smallint, IsActiveSunday smallint);
CREATE TABLE vw_ScheduleSetMemberMap (ScheduleSetObjectID varchar(36), ScheduleObjectID varchar(36), Exclude smallint);
CREATE TABLE vw_GlobalUser (ObjectID varchar(36), Alias varchar(64), FirstName varchar(64), LastName varchar(64), DisplayName varchar(64),
  DTMFAccessID varchar(40), LocationObjectID varchar(36), PartitionObjectID varchar(36), IsTemplate smallint);
CREATE TABLE vw_Subscriber (ObjectID varchar(36), Alias varchar(64), FirstName varchar(64), LastName varchar(64), DisplayName varchar(64),
  DTMFAccessID varchar(40), CallHandlerObjectID varchar(36), LocationObjectID varchar(36), CosObjectID varchar(36),
  MediaSwitchObjectID varchar(36), PartitionObjectID varchar(36), IsTemplate smallint, Exit_TargetHandlerObjectID varchar(36));
CREATE TABLE vw_Credential (UserObjectID varchar(36), CredentialType smallint, CredentialPolicyObjectID varchar(36));
CREATE TABLE vw_Mailbox (UserObjectID varchar(36), MailboxStoreObjectID varchar(36));
CREATE TABLE vw_PersonalGroup (ObjectID varchar(36), Alias varchar(64), UserObjectID varchar(36));
CREATE TABLE vw_SMTPProxyAddress (ObjectID varchar(36), Object_GlobalUserObjectID varchar(36), SMTPAddress varchar(128));
CREATE TABLE vw_AlternateName (ObjectID varchar(36), FirstName varchar(64), LastName varchar(64), GlobalUserObjectID varchar(36),
  DistributionListObjectID varchar(36), PersonalGroupObjectID varchar(36));
CREATE TABLE vw_NameSearchWeight (SubscriberObjectID varchar(36), Target_GlobalUserObjectID varchar(36),
  Target_DistributionListObjectID varchar(36), Weight integer);
CREATE TABLE vw_DeviceCustomConvSetting_Override (SubscriberObjectID varchar(36), Device_DTMFAccessIDObjectID varchar(36),
  AddressMode smallint, CommandDigitTimeout integer, ConfirmationConfidenceThreshold integer, ConfirmDeleteMessage smallint,
  ContinuousAddMode smallint, FirstDigitTimeout integer, InterDigitDelay integer, JumpToMessagesOnLogin smallint,
  MessageSpeed integer, MessageVolume integer, NameConfirmation smallint, PromptSpeed integer, PromptVolume integer,
  RepeatMenu integer, SaveMessageOnHangup smallint, SendMessageOnHangup smallint, SkipForwardTime integer,
  SkipPasswordForKnownDevice smallint, SkipReverseTime integer, SpeechIncompleteTimeout integer, SpeechSensitivity integer,
  UseVui smallint);
CREATE TABLE vw_Handler (ObjectID varchar(36), ObjectType integer, DisplayName varchar(64));
CREATE TABLE vw_CallHandler (ObjectID varchar(36), DisplayName varchar(64), IsPrimary smallint, PartitionObjectID varchar(36),
  AfterMessage_TargetHandlerObjectID varchar(36), Recipient_SubscriberObjectID varchar(36), Recipient_DistributionListObjectID varchar(36));
CREATE TABLE vw_Greeting (CallHandlerObjectID varchar(36), GreetingType varchar(32), AfterGreeting_TargetHandlerObjectID varchar(36));
CREATE TABLE vw_GreetingStreamFile (CallHandlerObjectID varchar(36), GreetingType varchar(32), LanguageCode integer, StreamFile varchar(64));
CREATE TABLE vw_MenuEntry (CallHandlerObjectID varchar(36), TouchtoneKey varchar(1), TargetHandlerObjectID varchar(36));
CREATE TABLE vw_Video (VideoObjectID varchar(36), Live smallint, MediaServerObjectID varchar(36), SessionID varchar(64), RecordedDuration integer);
CREATE TABLE vw_GreetingVideo (VideoObjectID varchar(36), CallHandlerObjectID varchar(36), GreetingType varchar(32), LanguageCode integer);
CREATE TABLE vw_ConnectorFactory (ObjectID varchar(36), MediaServerName varchar(64), MediaServerPrimaryHostName varchar(128), UserName varchar(64));
CREATE TABLE vw_InterviewHandler (ObjectID varchar(36), DisplayName varchar(64), DTMFAccessID varchar(40), PartitionObjectID varchar(36),
  DispatchDelivery smallint, AfterMessage_Action smallint, AfterMessage_TargetConversation varchar(64),
  AfterMessage_TargetHandlerObjectID varchar(36), Language integer, SendUrgentMsg smallint, UseCallLanguage smallint,
  UseDefaultLanguage smallint, Recipient_SubscriberObjectID varchar(36), Recipient_DistributionListObjectID varchar(36),
  VoiceName varchar(64));
CREATE TABLE vw_InterviewHandlerQuestion (InterviewHandlerObjectID varchar(36), QuestionNumber smallint, IsActive smallint,
  MaxMsgLength integer, StreamText varchar(255), VoiceFile varchar(64));
CREATE TABLE vw_DirectoryHandler (ObjectID varchar(36), DisplayName varchar(64), DTMFAccessID varchar(40), PartitionObjectID varchar(36),
  VoiceEnabled smallint, AutoRoute smallint, EndDialDelay integer, Language integer, MaxMatches integer, MenuStyle smallint,
  PlayAllNames smallint, SayCity smallint, SayDepartment smallint, SpeechConfidenceThreshold integer, SayExtension smallint,
  SearchByFirstName smallint, SearchScope smallint, SearchScopeObjectID varchar(36), ScopeObjectDistributionListObjectID varchar(36),
  StartDialDelay integer, Tries integer, Undeletable smallint, UseCallLanguage smallint, UseDefaultLanguage smallint,
  UseStarToExit smallint, UseCustomGreeting smallint,
  Exit_Action smallint, Exit_TargetConversation varchar(64), Exit_TargetHandlerObjectID varchar(36),
  NoInput_Action smallint, NoInput_TargetConversation varchar(64), NoInput_TargetHandlerObjectID varchar(36),
  NoSelection_Action smallint, NoSelection_TargetConversation varchar(64), NoSelection_TargetHandlerObjectID varchar(36),
  Zero_Action smallint, Zero_TargetConversation varchar(64), Zero_TargetHandlerObjectID varchar(36), VoiceName varchar(64));
CREATE TABLE vw_DirectoryHandlerPromptStreamFile (DirectoryHandlerObjectID varchar(36), LanguageCode integer, StreamFile varchar(64));
CREATE TABLE vw_DistributionList (ObjectID varchar(36), Alias varchar(64), DisplayName varchar(64), DTMFAccessID varchar(40),
  PartitionObjectID varchar(36), AllowContacts smallint, AllowForeignMessage smallint, VoiceName varchar(64));
CREATE TABLE vw_DistributionListMember (ObjectID varchar(36), DistributionListObjectID varchar(36), MemberUserObjectID varchar(36),
  MemberDistributionListObjectID varchar(36), Alias varchar(64));
CREATE TABLE vw_Role (ObjectID varchar(36), RoleName varchar(64));
CREATE TABLE vw_Policy (ObjectID varchar(36), UserObjectID varchar(36), Alias varchar(64), RoleObjectID varchar(36), TargetHandlerObjectID varchar(36));
CREATE TABLE vw_NotificationDevice (ObjectID varchar(36), SubscriberObjectID varchar(36), DisplayName varchar(64), Active smallint,
  PhoneNumber varchar(40), SMTPAddress varchar(128));
CREATE TABLE vw_NotificationDeviceHTML (ObjectID varchar(36), SubscriberObjectID varchar(36), DisplayName varchar(64), DeviceName varchar(64),
  Active smallint, CallbackNumber varchar(40), SMTPAddress varchar(128), MaxBody integer, MaxSubject integer,
  DisableMobileNumberFromPca smallint, DisableTemplateSelectionFromPca smallint, NotificationTemplateID varchar(36), Undeletable smallint);
CREATE TABLE vw_NotificationDeviceSMTP (ObjectID varchar(36), SubscriberObjectID varchar(36), DisplayName varchar(64), DeviceName varchar(64),
  Active smallint, PhoneNumber varchar(40), SMTPAddress varchar(128), MaxBody integer, MaxSubject integer, SendCallerID smallint,
  SendCount smallint, SendPcaLink smallint, StaticText varchar(255), Undeletable smallint, HeaderText varchar(255), FooterText varchar(255));
CREATE TABLE vw_NotificationDeviceSMS (ObjectID varchar(36), SubscriberObjectID varchar(36), DisplayName varchar(64), DeviceName varchar(64),
  Active smallint, RecipientAddress varchar(128), SenderAddress varchar(128), SMPPProviderObjectID varchar(36), MaxBody integer,
  MaxSubject integer, SendCallerID smallint, SendCount smallint, StaticText varchar(255), Undeletable smallint);
CREATE TABLE vw_NotificationDevicePager (ObjectID varchar(36), SubscriberObjectID varchar(36), DisplayName varchar(64), DeviceName varchar(64),
  Active smallint, PhoneNumber varchar(40), AfterDialDigits varchar(40), MediaSwitchObjectID varchar(36), BusyRetryInterval integer,
  DialDelay integer, MaxBody integer, MaxSubject integer, RetriesOnBusy integer, RetriesOnRNA integer, RetriesOnSuccess integer,
  SuccessRetryInterval integer, RingsToWait integer, RNARetryInterval integer, SendCallerID smallint, SendCount smallint,
  TransmitForcedAuthorizationCode smallint, Undeletable smallint, WaitConnect smallint);
CREATE TABLE vw_NotificationRule (ObjectID varchar(36), SubscriberObjectID varchar(36), NotificationDeviceObjectID varchar(36),
  DisplayName varchar(64), EventMask integer, FailRuleObjectID varchar(36), InitialDelay integer, RepeatInterval integer,
  RepeatNotify smallint, ScheduleSetObjectID varchar(36));
CREATE TABLE vw_NotificationRuleCriteria (NotificationRuleObjectID varchar(36), NotificationCriteria varchar(255));
CREATE TABLE vw_NotificationMWI (ObjectID varchar(36), SubscriberObjectID varchar(36), DisplayName varchar(64), MWIExtension varchar(40),
  MWIOn smallint, MediaSwitchObjectID varchar(36), UsePrimaryExtension smallint);
CREATE TABLE vw_SMPPProvider (ObjectID varchar(36), TextName varchar(64), System_ID varchar(64));
CREATE TABLE vw_MailboxStoreMap (ObjectID varchar(36), DisplayName varchar(64));
CREATE TABLE vw_FaxServer (ObjectID varchar(36), FaxServerName varchar(64));
CREATE TABLE vw_ExternalService (ObjectID varchar(36), DisplayName varchar(64), Server varchar(128), ServerType smallint);
CREATE TABLE vw_SubscriberExternalServiceMap (SubscriberObjectID varchar(36), ExternalServiceObjectID varchar(36), EmailAddress varchar(128),
  EmailAddressUseCorp smallint, EnableCalendarCapability smallint, EnableMailboxSynchCapability smallint, EnableMeetingCapability smallint,
  EnableTTSOfEmailCapability smallint, IsPrimaryMeetingService smallint, LoginType smallint, UserID varchar(64), UserPassword varchar(64),
  UserProfileNumber varchar(40));
CREATE TABLE vw_KeyMapAction (ConversationName varchar(64), LanguageCode integer, ActionTag varchar(64), IsVoiced smallint,
  KeyAssignment varchar(8), OrderInMenu integer);
CREATE TABLE vw_RoutingRule (ObjectID varchar(36), DisplayName varchar(64), RuleIndex integer, Type smallint, State smallint, CallType smallint,
  LanguageCode integer, UseCallLanguage smallint, UseDefaultLanguage smallint, Route_Action smallint, Route_TargetConversation varchar(64),
  Route_TargetHandlerObjectID varchar(36), Route_TargetHandlerObjectType integer, SearchSpaceObjectID varchar(36), Undeletable smallint);
CREATE TABLE vw_RoutingRuleCondition (ObjectID varchar(36), RoutingRuleObjectID varchar(36), Parameter smallint, Operator smallint,
  OperandValue varchar(64), MediaSwitchObjectID varchar(36), MediaPortObjectID varchar(36));
