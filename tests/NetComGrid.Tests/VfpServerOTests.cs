/*
 * Checks that VfpServerO.Test joins its two arguments, and that both StoreDataSet and StoreFile
 * refuse an empty name, a name starting with a digit, or one holding other characters. Each
 * refusal must set Merror, and a new VfpServerO is used for the second call.
 */
using System.Data;
using Xunit;

namespace NetComGrid.Tests
{
    public class VfpServerOTests
    {
        [Fact]
        public void TestAnswersBothArgumentsJoined()
        {
            Assert.Equal("ReturnResult181500", new VfpServerO().Test("ReturnResult", "181500"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("1Proc")]
        [InlineData("Proc; x")]
        public void ProcedureNameThatIsNotAnIdentifierIsRefused(string name)
        {
            VfpServerO server = new VfpServerO();
            DataSet ds = server.StoreDataSet(name, "181500", "");
            Assert.Empty(ds.Tables);
            Assert.Equal("Invalid procedure name " + name, server.Merror);

            server = new VfpServerO();
            Assert.Equal("Invalid procedure name " + name, server.StoreFile(name, "181500", "", ""));
            Assert.Equal("Invalid procedure name " + name, server.Merror);
        }
    }
}
