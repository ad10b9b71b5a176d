/*
 * Descriptive entries for a run, plus integer Gear and Tps values.
 */
namespace Dyno.Core.Models.Tests
{
    public class TestRunInfo
    {
        public string Description { get; set; }
        public string InternalDescription { get; set; }
        public int Gear { get; set; }
        public int Tps { get; set; }
    }
}
