/*
 * Checks that a SQL action runs exactly its statement on the database double, while a null
 * statement succeeds and runs nothing, and that CheckSelect turns a throwing view into false.
 */
using Deployment_Tool;
using Xunit;

namespace DeploymentTool.Tests
{
    public class DatabaseActionTests
    {
        [Fact]
        public void SqlActionRunsItsStatementAndANullStatementRunsNothing()
        {
            var database = new DatabaseDouble();
            DatabaseAction action = new DatabaseActionSQL("UPDATE Property SET Property.Value='0' WHERE Property.Property='TSC_LANG'");
            // Execute must still return true for this one, yet the list below holds a single
            // statement.
            DatabaseAction empty = new DatabaseActionSQL(null);

            Assert.True(action.Execute(null, database));
            Assert.True(empty.Execute(null, database));

            Assert.Equal(new[] { "UPDATE Property SET Property.Value='0' WHERE Property.Property='TSC_LANG'" }, database.Executed);
        }

        [Fact]
        public void CheckSelectIsFalseWhenTheViewThrows()
        {
            Assert.True(DatabaseHelper.CheckSelect(new DatabaseDouble()));
            Assert.False(DatabaseHelper.CheckSelect(new DatabaseDouble { ThrowOnExecute = true }));
        }
    }
}
