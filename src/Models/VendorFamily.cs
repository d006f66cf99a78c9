/*
 * Describes one signature-library family: its id, display name, base risk, snark line and two
 * arrays of match strings.
 */
namespace Ralsario.RogueCleaner.Models
{
    /// <summary>特征库中的一个流氓家族。</summary>
    public class VendorFamily
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public RiskLevel BaseRisk { get; set; }
        public string Snark { get; set; }
        public string[] Patterns { get; set; }
        public string[] Strong { get; set; }
    }
}
