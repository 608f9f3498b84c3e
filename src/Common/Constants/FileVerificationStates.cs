namespace Insight.ArcReachHeaterData.UI.Common.Constants
{
    /// <summary>
    /// Outcome of checking a data file: its structure, its hash and the validation service's
    /// answer.
    /// </summary>
    public enum FileVerificationStates
    {
        NotChecked,
        Validated,
        Invalidated,
        CorruptFile,
        Duplicate
    }
}
