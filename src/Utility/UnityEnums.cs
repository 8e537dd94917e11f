// ReSharper disable CheckNamespace

namespace Calranex.Utility
{
    /// <summary>
    /// Values are implicit: LastNameFirst is 0, Extension is 1 and FirstNameFirst is 2.
    /// </summary>
    public enum UnityAddressingMode
    {
        LastNameFirst,
        Extension,
        FirstNameFirst
    }

    /// <summary>
    /// Values are implicit. Primary is 0, AdminAdded1 to AdminAdded10 are 1 to 10, and UserAdded1
    /// to UserAdded10 are 11 to 20. Inserting a member would shift every number after it.
    /// </summary>
    public enum UnityAlternateExtensionType
    {
        Primary,
        AdminAdded1,
        AdminAdded2,
        AdminAdded3,
        AdminAdded4,
        AdminAdded5,
        AdminAdded6,
        AdminAdded7,
        AdminAdded8,
        AdminAdded9,
        AdminAdded10,
        UserAdded1,
        UserAdded2,
        UserAdded3,
        UserAdded4,
        UserAdded5,
        UserAdded6,
        UserAdded7,
        UserAdded8,
        UserAdded9,
        UserAdded10
    }

    /// <summary>
    /// Implicit values 0 to 2, with SystemDefaultClock as 0, which is also the default of an unset
    /// field.
    /// </summary>
    public enum UnityClockMode
    {
        SystemDefaultClock,
        HourClock12,
        HourClock24
    }

    /// <summary>
    /// Explicit values start at 3, so an unset field holds 0, which names no member.
    /// </summary>
    public enum UnityCredentialType
    {
        GuiPassword = 3,
        PhonePin = 4
    }

    /// <summary>
    /// Every value is explicit, so declaration order has no effect on the numbers. The value 5 has
    /// no name.
    /// </summary>
    public enum UnityNotificationDeviceType
    {
        Fax = 3,
        MP3 = 7,
        Pager = 2,
        Phone = 1,
        SMS = 6,
        SMTP = 4
    }

    /// <summary>
    /// Implicit values from Standard as 0 through Error as 6. Reordering the members would change
    /// them.
    /// </summary>
    public enum UnityGreetingType
    {
        Standard,
        OffHours,
        Alternate,
        Busy,
        Holiday,
        Internal,
        Error
    }

    public enum UnityNotificationEventTypes
    {
        AllMessage = 0,
        NewFax = 1,
        NewUrgentFax = 2,
        NewVoiceMail = 3,
        NewUrgentVoiceMail = 4,
        DispatchMessage = 5,
        UrgentDispatchMessage = 6
    }

    /// <summary>
    /// Explicit, non-contiguous numbers. Only the listed values have names, so casting any other
    /// integer gives an unnamed value.
    /// </summary>
    public enum UnityObjectType
    {
        NullType = 0,
        Subscriber = 1,
        DistributionList = 2,
        CallHandler = 3,
        InterviewHandler = 5,
        NameLookupHandler = 6,
        Schedules = 7,
        Cos = 8,
        PrivateDistributionList = 64,
        Switch = 101,
        User = 102,
        RoutingRule = 103,
        PersonalContact = 103,
        SystemContact = 104,
        GlobalUser = 105,
        Location = 106,
        Partition = 107,
        Searchspace = 108,
        CustomKeyMap = 109,
        PostGreetingRecording = 110,
        ExternalService = 111,
        Mailstore = 112,
        FaxServer = 113
    }

    public enum UnityPlayWhatType
    {
        SystemGreeting = 0,
        RecordedGreeting = 1,
        NoGreeting = 2
    }

    /// <summary>
    /// Explicit contiguous values from SubMenu as 0 to SubMenuOpt1 as 12.
    /// </summary>
    public enum UnitySubscriberConversationTui
    {
        SubMenu = 0,
        SubMenu_Alternate_Custom = 1,
        SubMenu_Alternate_Custom1 = 2,
        SubMenu_Alternate_Custom2 = 3,
        SubMenu_Alternate_Custom3 = 4,
        SubMenu_Alternate_Custom4 = 5,
        SubMenu_Alternate_Custom5 = 6,
        SubMenu_Alternate_Custom6 = 7,
        SubMenu_AlternateI = 8,
        SubMenu_AlternateN = 9,
        SubMenu_AlternateS = 10,
        SubMenu_AlternateX = 11,
        SubMenuOpt1 = 12
    }

    public enum UnityTransferActionType
    {
        PlayGreeting = 0,
        Transfer = 1
    }

    public enum UnityTransferOptionType
    {
        Standard = 0,
        OffHours = 1,
        Alternate = 2
    }

    public enum UnityTransferType
    {
        Unsupervised = 0,
        Supervised = 1
    }

    /// <summary>
    /// Explicit values 0 to 8, with Ignore as 0, the default for an unset field.
    /// </summary>
    public enum UnityActionType
    {
        Ignore = 0,
        HangUp = 1,
        GoTo = 2,
        Error = 3,
        TakeMessage = 4,
        SkipGreeting = 5,
        RestartGreeting = 6,
        TransferToAlternateContactNumber = 7,
        RouteFromNextRule = 8
    }
}
