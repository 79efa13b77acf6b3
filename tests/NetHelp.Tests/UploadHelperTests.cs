/*
 * Checks reading the upload URL from the testing INI file through IniUtils, and that email
 * validation needs a domain after the @.
 */
using System.IO;
using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;
using Xunit;

namespace NetHelp.Tests
{
    public class UploadHelperTests
    {
        [Fact]
        public void TestingIniOverridesTheUploadUrl()
        {
            string iniPath = IniUtils.TestingIniPath;
            // The same key in another section must be ignored, the ; line skipped, and spaces
            // around key and value trimmed.
            File.WriteAllLines(iniPath, new[] { "[Other]", "UploadLogsURL=http://wrong/", "[Misc]", "; comment", " UploadLogsURL = http://127.0.0.1:8080/MRAS/upload " });
            try
            {
                Assert.Equal("http://127.0.0.1:8080/MRAS/upload", IniUtils.GetStringValue(iniPath, "Misc", "UploadLogsURL"));
                // A key missing from the section yields an empty string, not null.
                Assert.Equal(string.Empty, IniUtils.GetStringValue(iniPath, "Misc", "Missing"));
            }
            finally
            {
                File.Delete(iniPath);
            }
            // Once the file is deleted the lookup gives an empty string too, so a missing INI file
            // does not throw.
            Assert.Equal(string.Empty, IniUtils.GetStringValue(iniPath, "Misc", "UploadLogsURL"));
        }

        [Fact]
        public void EmailMustHaveADomain()
        {
            ILogger logger = ILoggerFactory.GetLogger();
            Assert.True(Validations.IsValidEmail("jane.doe@example.com", logger));
            // An empty domain after @ and an address with no @ are both rejected.
            Assert.False(Validations.IsValidEmail("jane.doe@", logger));
            Assert.False(Validations.IsValidEmail("jane.doe", logger));
        }
    }
}
