namespace Telvevan.Core.Enums
{
    /// <summary>Order of a person's given and family names (setting "PersonNameStyle").</summary>
    public enum PersonNameStyle
    {
        GivenFamily = 0,
        FamilyGiven = 1,
        TradSimpleGivenFamily = 2,
        EasternWesternGivenFamily = 3,
    }

    /// <summary>What a published report is rendered to (setting "ReportPublishFormat").</summary>
    public enum ReportPublishFormat
    {
        PDF = 0,
        JPEG = 1,
    }
}
