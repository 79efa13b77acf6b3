/*
 * Checks how UICustomization reads dyn_cust/config.xml under the application path: relabelling,
 * hiding and disabling controls, custom help-desk numbers, and the fallbacks when the file fails
 * the schema or is absent. LoadConfig writes the XML, builds the object and runs
 * ProcessUICustomization before any query, so every assertion reads state built from that file.
 * xUnit makes a new instance for each test and disposes it, so Dispose deletes the folder and no
 * config leaks into the test that expects none. The last test covers the registry helper that
 * stores the chosen country.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;
using ELVIRIA.Windows.Client.Model.DataAccess.AccessPoints;
using ELVIRIA.Windows.Client.UI;
using Microsoft.Win32;
using Xunit;

namespace NetHelp.Tests
{
    public class UICustomizationTests : IDisposable
    {
        // Stands for the window: customisation is keyed by the type's name.
        private class CustomerSupport : DependencyObject
        {
        }

        private readonly string m_configDir = Path.Combine(Paths.ApplicationPath, "dyn_cust");

        public void Dispose()
        {
            if (Directory.Exists(m_configDir))
            {
                Directory.Delete(m_configDir, true);
            }
        }

        /// <summary>
        /// IsUsingDynamicCustomizations is asserted before processing, so the file's presence alone
        /// switches customization on.
        /// </summary>
        private UICustomization LoadConfig(string xml)
        {
            Directory.CreateDirectory(m_configDir);
            File.WriteAllText(Path.Combine(m_configDir, "config.xml"), xml);
            var customization = new UICustomization(ILoggerFactory.GetLogger());
            Assert.True(customization.IsUsingDynamicCustomizations());
            customization.ProcessUICustomization();
            return customization;
        }

        [Fact]
        public void ValidConfigRelabelsHidesDisablesAndGivesCustomNumbers()
        {
            var customization = LoadConfig(@"<config><user_interface><module name=""CustomerSupport"">
                <resource name=""Title"" value=""Acme"" />
                <resource name=""m_gatherLogsButton"" show=""N"" />
                <resource name=""m_detailedTracingButton"" enable=""n"" />
                <resource name=""Tracing"" value=""Acme Tracing"" />
                <customized_helpdesk_numbers>
                  <country name=""Zeeland"">
                    <helpdesk phonenumber=""555-0101"" description=""Line one\nLine two"" />
                    <helpdesk description=""Web chat only"" />
                  </country>
                  <country name=""Atlantis"" />
                  <country name=""Avalon""><helpdesk phonenumber=""555-0202"" /></country>
                </customized_helpdesk_numbers>
              </module><module name=""NetClientDll""><resource name=""m_gatherLogsButton"" show=""N"" /></module></user_interface></config>");

            Assert.True(customization.ExistsCutomHelpDeskNumbers());
            Assert.True(customization.LoadHelpDeskNumbers(out IDictionary<string, IList<HelpDeskNumber>> numbers));
            // Countries keep file order. Atlantis has no helpdesk entries and is dropped, so only
            // Zeeland and Avalon remain.
            Assert.Equal(new[] { "Zeeland", "Avalon" }, numbers.Keys.ToArray());
            // The second Zeeland entry has no phonenumber attribute and yields an empty string,
            // not null.
            Assert.Equal(new[] { "555-0101", "" }, numbers["Zeeland"].Select(n => n.PhoneNumber).ToArray());
            // The literal backslash-n in the verbatim XML is turned into Environment.NewLine.
            Assert.Equal("Line one" + Environment.NewLine + "Line two", numbers["Zeeland"][0].Description);

            Assert.False(customization.GetControlVisible("CustomerSupport", "m_gatherLogsButton"));
            // An entry with only show set leaves the control enabled; hiding and disabling are
            // separate.
            Assert.True(customization.GetControlEnabled("CustomerSupport", "m_gatherLogsButton"));
            // The lowercase "n" still disables, so the flag is read without regard to case.
            Assert.False(customization.GetControlEnabled("CustomerSupport", "m_detailedTracingButton"));
            // The lookup is keyed by the object's type name, CustomerSupport, and "tracing"
            // matches resource "Tracing" despite the case. A name with no matching resource comes
            // back unchanged.
            Assert.Equal("Acme Tracing", customization.GetTileName(new CustomerSupport(), "tracing"));
            Assert.Equal("Other", customization.GetTileName(new CustomerSupport(), "Other"));
            Assert.Equal("Acme", customization.LoadResourceString("Title"));
            // DefaultMessageBoxTitle is not in the config but still resolves after a valid load;
            // the other tests expect an empty string when loading fails or no config exists.
            Assert.Equal("Net Health", customization.LoadResourceString("DefaultMessageBoxTitle"));

            // Modules of other components are left out, and a failing lookup gives the default.
            Assert.True(customization.GetControlVisible("NetClientDll", "m_gatherLogsButton"));
            Assert.True(customization.ShowHideControl(null, "m_gatherLogsButton"));
            Assert.True(customization.DisableControl(null, "m_detailedTracingButton"));
            // Expected to return without throwing when given no window.
            customization.ApplyUICustomization(null);
        }

        [Fact]
        public void ConfigThatFailsTheSchemaLoadsNothing()
        {
            // The module has no name attribute, so the file fails the schema and none of its
            // settings apply.
            var customization = LoadConfig(@"<config><user_interface><module>
                <resource name=""m_gatherLogsButton"" show=""N"" />
                <customized_helpdesk_numbers><country name=""Zeeland""><helpdesk phonenumber=""555-0101"" /></country></customized_helpdesk_numbers>
              </module></user_interface></config>");

            Assert.False(customization.ExistsCutomHelpDeskNumbers());
            Assert.True(customization.GetControlVisible("CustomerSupport", "m_gatherLogsButton"));
            Assert.Equal("Tracing", customization.GetTileName(new CustomerSupport(), "Tracing"));
            Assert.Equal(string.Empty, customization.LoadResourceString("DefaultMessageBoxTitle"));
            customization.LoadHelpDeskNumbers(out IDictionary<string, IList<HelpDeskNumber>> numbers);
            // Even after a failed load the out dictionary is empty rather than null.
            Assert.Empty(numbers);
        }

        [Fact]
        public void WithoutConfigNothingIsCustomized()
        {
            var customization = new UICustomization(ILoggerFactory.GetLogger());
            customization.ProcessUICustomization();

            Assert.False(customization.IsUsingDynamicCustomizations());
            Assert.False(customization.ExistsCutomHelpDeskNumbers());
            Assert.Equal(string.Empty, customization.LoadResourceString("DefaultMessageBoxTitle"));
            customization.LoadHelpDeskNumbers(out IDictionary<string, IList<HelpDeskNumber>> numbers);
            Assert.Empty(numbers);
        }

        [Fact]
        public void RemembersTheChosenCountry()
        {
            const string subKey = "NetHelpTests";
            try
            {
                // Writing null afterwards leaves the stored "Canada" in place. The cleanup path
                // shows values live under Software\ELVIRIA\NetHelp\ plus the subkey.
                RegUtils.SetValue(Registry.CurrentUser, subKey, "CustomerSupportCountry", "Canada");
                RegUtils.SetValue(Registry.CurrentUser, subKey, "CustomerSupportCountry", null);
                Assert.Equal("Canada", RegUtils.GetString(Registry.CurrentUser, subKey, "CustomerSupportCountry"));
                Assert.Null(RegUtils.GetString(Registry.CurrentUser, subKey, "Missing"));
                // A missing value name and a missing subkey both give null instead of throwing.
                Assert.Null(RegUtils.GetString(Registry.CurrentUser, subKey + "Missing", "CustomerSupportCountry"));
            }
            finally
            {
                // Passing false means no exception if the subkey was never created.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\ELVIRIA\NetHelp\" + subKey, false);
            }
        }
    }
}
