/*
 * Ranks risk so that a larger integer means higher risk.
 */
namespace Ralsario.RogueCleaner.Models
{
    /// <summary>风险等级，按升序排列（排序时取 (int)Risk 倒序）。</summary>
    public enum RiskLevel
    {
        /// <summary>
        /// Zero, so an unset Risk reads as None.
        /// </summary>
        None,
        Low,
        Mid,
        High
    }
}
