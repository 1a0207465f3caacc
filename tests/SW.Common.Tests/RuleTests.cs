/*
 * Checks that RuleEvaluator builds an {Object.Field} placeholder and splits a dotted reference
 * into its parts. It also fills placeholders in a string from a dictionary, reading dotted names
 * through IFieldValueGetter.
 */
using System.Collections.Generic;
using SW.Common.Interfaces;
using Xunit;

namespace SW.Common.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// A missing field yields null instead of throwing.
        /// </summary>
        class Fields : Dictionary<string, object>, IFieldValueGetter
        {
            public object GetFieldValue(string field)
            {
                return TryGetValue(field, out var value) ? value : null;
            }
        }

        [Fact]
        public void RuleIsFormattedSplitAndEvaluated()
        {
            string rule = RuleEvaluator.FormatRule("Name", "Project");
            Assert.Equal("{Project.Name}", rule);
            Assert.Equal("Name", RuleEvaluator.GetVarFromRule("Project.Name"));
            Assert.Equal("Project", RuleEvaluator.GetObjectFromRule("Project.Name"));

            var evaluator = new RuleEvaluator(new Dictionary<string, object>
            {
                { "Project", new Fields { { "Name", "Alpha" }, { "Number", " " } } },
                { "Year", 2024 },
            });

            // Trace: Alpha and 2024 fill their slots, and the blank Number comes out empty, so the
            // result ends with the last dash.
            Assert.Equal("P-Alpha-2024-", evaluator.EvaluateRule("P-" + rule + "-{Year}-{Project.Number}"));
        }
    }
}
