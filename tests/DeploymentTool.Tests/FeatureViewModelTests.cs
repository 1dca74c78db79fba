/*
 * Builds feature trees from a database double that answers each Feature query with the rows for
 * the parent named in its SQL. It then checks the tree's shape, its three-state check marks, how a
 * checked parent and its children update each other, and which SQL statements the unchecked parts
 * turn into.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Deployment_Tool;
using Xunit;

namespace DeploymentTool.Tests
{
    public class FeatureViewModelTests
    {
        // Feature rows (Title, Feature, Level) under each parent, as the Feature table holds them.
        private static readonly Dictionary<string, List<object[]>> FeatureRows = new Dictionary<string, List<object[]>>
        {
            [""] = new List<object[]>
            {
                new object[] { "Outputs", "Accessories", 1 },
                new object[] { "Explorer menu", "Explorer_Menu_Extension", 3 },
                new object[] { "Extras", "Extras", 1001 },
            },
            ["Accessories"] = new List<object[]>
            {
                new object[] { "FTP", "Accessory_FTP", 1001 },
                new object[] { "Word", "Accessory_Word", 1 },
            },
            ["Extras"] = new List<object[]>
            {
                new object[] { "Tool", "Extra_Tool", 1001 },
            },
        };

        private static List<FeatureViewModel> CreateFeatures()
        {
            var database = new DatabaseDouble
            {
                Rows = sql =>
                {
                    // A statement without the Feature_Parent clause also yields an empty capture
                    // here and so gets the root rows; an unknown parent gets none.
                    string parent = Regex.Match(sql, "Feature_Parent = '([^']*)'").Groups[1].Value;
                    return FeatureRows.TryGetValue(parent, out var rows) ? rows : new List<object[]>();
                }
            };
            return FeatureViewModel.CreateFeatures(database);
        }

        [Fact]
        public void CreateFeaturesBuildsTheTreeAndMarksMixedParentsIndeterminate()
        {
            var features = CreateFeatures();

            Assert.Equal(new[] { "Accessories", "Explorer_Menu_Extension", "Extras" }, features.Select(f => f.Feature));
            Assert.Equal(new[] { "Accessory_FTP", "Accessory_Word" }, features[0].Children.Select(f => f.Feature));
            // Accessories' own Level is 1, yet its children read unchecked (FTP, 1001) and checked
            // (Word, 1), so it reads null.
            Assert.Null(features[0].IsChecked);
            Assert.Equal(new bool?[] { false, true }, features[0].Children.Select(f => f.IsChecked));
            // Level 3 reads as checked, and Extras' 1001 as unchecked, matching its only child.
            Assert.True(features[1].IsChecked);
            Assert.False(features[2].IsChecked);
            Assert.Empty(features[1].Children);
        }

        [Fact]
        public void CheckingAParentChecksItsChildrenAndAChildUpdatesItsParent()
        {
            var outputs = CreateFeatures()[0];

            // Each step feeds the next: the parent goes true, then mixed when one child is
            // cleared, then false once both are.
            outputs.IsChecked = true;
            Assert.All(outputs.Children, child => Assert.True(child.IsChecked));

            outputs.Children[0].IsChecked = false;
            Assert.Null(outputs.IsChecked);

            outputs.Children[1].IsChecked = false;
            Assert.False(outputs.IsChecked);
        }

        [Fact]
        public void GetDatabaseActionsExcludesUncheckedFeaturesAndLeavesIndeterminateNodesToTheirChildren()
        {
            var listActions = new List<DatabaseAction>();
            foreach (var feature in CreateFeatures())
            {
                feature.GetDatabaseActions(ref listActions);
            }

            var database = new DatabaseDouble();
            foreach (DatabaseAction action in listActions)
            {
                action.Execute(null, database);
            }
            // Indeterminate Accessories and checked Word add nothing; unchecked FTP becomes a
            // property set to '0' rather than a level change; Explorer_Menu_Extension keeps Level
            // 3, and unchecked Extras and its child each get Level 1001.
            Assert.Equal(new[]
            {
                "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_ALLOW_FTP'",
                "UPDATE Feature SET Feature.Level=3 WHERE Feature.Feature='Explorer_Menu_Extension'",
                "UPDATE Feature SET Feature.Level=1001 WHERE Feature.Feature='Extras'",
                "UPDATE Feature SET Feature.Level=1001 WHERE Feature.Feature='Extra_Tool'",
            }, database.Executed);
        }
    }
}
