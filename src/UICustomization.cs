/*
 * Loads an optional customization file, dyn_cust\config.xml under the application path, after
 * checking it against config.xsd. Its resource entries are grouped by module name and used to
 * hide, disable or retext WPF controls and window titles. ProcessUICustomization must succeed
 * before any lookup has data: until then ResourceMap and Resources stay null, and every lookup
 * returns its default (visible, enabled, original text). Most lookups also check on each call that
 * the XML file still exists. LoadHelpDeskNumbers parses the same file again on its own and does
 * not depend on the earlier load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;
using ELVIRIA.Windows.Client.Model.DataAccess.AccessPoints;
using ELVIRIA.Windows.Client.UI.Properties;

// ReSharper disable CheckNamespace

namespace ELVIRIA.Windows.Client.UI
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// All instance state is filled by one successful ProcessUICustomization parse. That parse sets
    /// the resource collections and also the APN, helpdesk and LPE flags that the Exists methods
    /// return.
    /// </summary>
    internal class UICustomization
    {
        /// <summary>
        /// Keyed by the module element's name attribute. Lookups pass dp.GetType().Name, so a
        /// module only applies to an object whose runtime class name, without namespace, equals
        /// that name.
        /// </summary>
        private Dictionary<string, List<UIResource>> ResourceMap;
        /// <summary>
        /// Flat list of every resource from every module except NetClientDll and NetDir.
        /// LoadResourceString searches it by resource name across all modules.
        /// </summary>
        private List<UIResource> Resources;
        /// <summary>
        /// Set when any custom_apn element anywhere has a locked attribute equal to "y" in any
        /// case.
        /// </summary>
        bool bAPNLocked; //true if there is customization on custom apn
        bool bHelpdeskExists;
        bool bLPERulesExists;
        private readonly ILogger m_logger;
        private readonly XMLValidator m_validator;

        /// <summary>
        /// Static, so it is shared by all instances, but each constructor resets it to false. A new
        /// instance therefore parses again on its first ProcessUICustomization call.
        /// </summary>
        private static bool m_customizationLoaded;

        public UICustomization(ILogger logger)
        {
            m_logger = logger;
            m_validator = new XMLValidator(logger);
            m_customizationLoaded = false;
        }

        /// <summary>
        /// Returns the map's own list for that module, or null when nothing is loaded or the module
        /// is absent.
        /// </summary>
        public List<UIResource> GetResourceByName(string resourceName)
        {
            List<UIResource> rResource = null;
            if (ResourceMap != null)
            {
                ResourceMap.TryGetValue(resourceName, out rResource);
            }
            return rResource;

        }

        /// <summary>
        /// Parses only when three conditions hold: the file exists, nothing is loaded yet, and
        /// validation passes. Otherwise the call does nothing and leaves the earlier state in
        /// place.
        /// </summary>
        public void ProcessUICustomization()
        {
            StringBuilder xmlPath = new StringBuilder();
            StringBuilder xsdPath = new StringBuilder();
            xmlPath.AppendFormat("{0}dyn_cust\\config.xml", Paths.ApplicationPath);
            xsdPath.AppendFormat("{0}config.xsd", Paths.ApplicationPath);

            //If Customization file not exists No Customization do anything
            if (IsUsingDynamicCustomizations() && !m_customizationLoaded && m_validator.Validate(xmlPath.ToString(), xsdPath.ToString()))
            {
                // Any exception is logged and leaves the loaded flag false, so a later call tries
                // again. Fields assigned before the failure keep their new values.
                try
                {
                    StreamReader reader = File.OpenText(xmlPath.ToString());
                    // The query that follows skips modules named NetClientDll or NetDir in any
                    // case and makes one UIResource per resource element. A missing value becomes
                    // "" and a missing show or enable becomes "Y". For example, <resource
                    // name="OkButton" enable="N"/> gives strValue "", cShow "Y", cEnable "N".
                    XDocument doc = XDocument.Load(reader);

                    //map all resources based on name attribute
                    Resources = doc.Descendants("user_interface").Elements("module")
                    .Where(module => (module.Attribute("name").Value.ToLower() != "NetClientDll".ToLower() && module.Attribute("name").Value.ToLower() != "NetDir".ToLower()))
                    .SelectMany(module => module.Elements("resource"), (module, resource) => new UIResource
                    {
                        ModuleName = module.Attribute("name").Value,
                        ResourceName = resource.Attribute("name").Value,
                        strValue = resource.Attributes("value").Any() ? resource.Attribute("value").Value : "",
                        cShow = resource.Attributes("show").Any() ? resource.Attribute("show").Value : "Y",
                        cEnable = resource.Attributes("enable").Any() ? resource.Attribute("enable").Value : "Y"
                    }).ToList();

                    // Modules that share a name merge into one list, in document order. For
                    // example, modules A, B, A give key A holding the resources of both A modules.
                    ResourceMap
                     = Resources.GroupBy(resource => resource.ModuleName).Select(g => g).ToDictionary(x => x.Key, x => x.ToList());

                    bAPNLocked = doc.Descendants("custom_apn").Attributes("locked").Any(element => element.Value.ToLower() == "y");
                    // Only presence is recorded, anywhere in the document, even if the element has
                    // no children.
                    bHelpdeskExists = doc.Descendants("customized_helpdesk_numbers").Any();

                    bLPERulesExists = doc.Descendants("lpe_rules").Any();

                    reader.Close();
                    doc = null;
                    // Set last, so the flag is true only after every field above has been
                    // assigned.
                    m_customizationLoaded = true;
                }
                catch (Exception e)
                {
                    m_logger.LogError("Exception reading the XML file " + e.Message);

                }

            }
            return;

        }

        /// <summary>
        /// The first resource whose name matches UId exactly wins, from any module. With no match,
        /// the compiled string is looked up through ResUtils in the namespace from Settings. When
        /// the file is absent, nothing is loaded, or UId is null or empty, the result is an empty
        /// string, not the compiled string.
        /// </summary>
        public string LoadResourceString(string UId)
        {
            if (IsUsingDynamicCustomizations() && Resources != null && Resources.Capacity > 0 && !string.IsNullOrEmpty(UId))
            {
                UIResource resource = Resources.FirstOrDefault(res => res.ResourceName == UId);
                return resource != null ? resource.strValue : ResUtils.GetResString(Settings.Default.ResourcesNamespace, System.Reflection.Assembly.GetExecutingAssembly(), UId);
            }

            return string.Empty;

        }

        /// <summary>
        /// Concatenates without adding a separator, so Paths.ApplicationPath has to end with one.
        /// </summary>
        private string GetXmlFilePath()
        {
            return Paths.ApplicationPath + @"dyn_cust\" + "config.xml";
        }

        private string GetXsdFilePath()
        {
            return Paths.ApplicationPath + @"config.xsd";
        }


        /// <summary>
        /// Hits the file system on every call. If the file is deleted at run time, the methods that
        /// call this stop customizing even though data is still loaded.
        /// </summary>
        public bool IsUsingDynamicCustomizations()
        {
            // check if actual customization config file exists
            bool bUsedCustomization = false;
            string filePath = GetXmlFilePath();
            if (File.Exists(filePath))
            {
                bUsedCustomization = true;
            }
            return bUsedCustomization;
        }

        // process dependency objects
        public void ApplyUICustomization(DependencyObject dpObject)
        {
            // This try covers only scheduling the work. The action runs later on dpObject's
            // dispatcher, outside this catch; SetControlProperty catches its own exceptions.
            try
            {
                if (IsUsingDynamicCustomizations() && ResourceMap != null && ResourceMap.Count > 0)
                {
                    //Schedule in event loop as we might be part of parent window construction
                    dpObject.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        string objName = string.Empty;
                        List<UIResource> custResList;
                        objName = dpObject.GetType().Name;
                        // Looks up the module named after the object's runtime class. A window
                        // class named MainWindow reads module "MainWindow".
                        if (ResourceMap.TryGetValue(objName, out custResList) && custResList.Count > 0)
                        {
                            UIElement Item = null;
                            // Entries are applied in document order. A later entry for the same
                            // control can overwrite text set by an earlier one, but cannot undo a
                            // hide or disable.
                            foreach (UIResource custRes in custResList)
                            {
                                //Check for Connect Button ans special case as it has three different resources
                                //ConnectButtonN ConnectButtonHC
                                if (custRes.ResourceName.Equals("ConnectButton"))
                                {
                                    // ConnectButton and DisconnectButton each stand for two
                                    // controls. Only the control for the current contrast mode is
                                    // customized; in high contrast, ConnectButton targets
                                    // ConnectButtonHC and otherwise ConnectButtonN.
                                    string suffix = string.Empty;
                                    if (SystemParameters.HighContrast)
                                    {
                                        suffix = "ConnectButtonHC";
                                    }
                                    else
                                    {
                                        suffix = "ConnectButtonN";
                                    }
                                    Item = UIUtils.FindUIControl(dpObject, suffix);
                                }
                                else if (custRes.ResourceName.Equals("DisconnectButton"))
                                { //DisconnectButton
                                    string suffix = string.Empty;
                                    if (SystemParameters.HighContrast)
                                    {
                                        suffix = "DisconnectButtonHC";
                                    }
                                    else
                                    {
                                        suffix = "DisconnectButtonN";
                                    }
                                    Item = UIUtils.FindUIControl(dpObject, suffix);
                                }
                                else
                                {
                                    // Any other resource name is used directly as the control name
                                    // to search for.
                                    Item = UIUtils.FindUIControl(dpObject, custRes.ResourceName);
                                }

                                // Item can be null when no control is found. SetControlProperty
                                // then reaches only the Title check.
                                SetControlProperty(dpObject, Item, custRes);
                            }
                        }
                    }), null);
                }
            }
            catch (Exception e)
            {
                m_logger.LogError("ApplyUICustomization Exception: " + e.Message);
            }
        }

        //Check if we have to modify this property of control
        public string GetResourceControlText(DependencyObject dp, string ResourceName)
        {
            // Returns the value of the last entry whose name matches ResourceName exactly, case
            // included. It returns "" when there is no match, no customization, or the matched
            // entry has an empty value, and callers cannot tell these cases apart.
            string ControlText = string.Empty;
            string objName = string.Empty;
            objName = dp.GetType().Name;
            //Check if we are using customized UI
            if (IsUsingDynamicCustomizations() && ResourceMap != null &&
                ResourceMap.Count > 0 && ResourceMap.TryGetValue(objName, out List<UIResource> custResList)
                && custResList.Count > 0)
            {
                foreach (UIResource custRes in custResList)
                {
                    if (custRes.ResourceName.Equals(ResourceName))
                    {
                        ControlText = custRes.strValue;
                    }

                }
            }
            return ControlText;
        }

        public bool GetControlEnabled(string Parent, string ControlName)
        {
            // Parent is taken as the module name directly, not derived from an object's type. Any
            // matching entry with enable "n" in any case makes the result false; a later "Y" entry
            // does not restore true.
            bool returnVal = true;
            //Check if we are using customized UI
            if (IsUsingDynamicCustomizations() && ResourceMap != null &&
                ResourceMap.Count > 0 && ResourceMap.TryGetValue(Parent, out List<UIResource> custResList)
                && custResList.Count > 0)
            {
                foreach (UIResource custRes in custResList)
                {
                    if (custRes.ResourceName.Equals(ControlName) && custRes.cEnable.ToLower() == "n")
                    {
                        returnVal = false;
                    }

                }
            }
            return returnVal;

        }

        public bool GetControlVisible(string Parent, string ControlName)
        {
            // Same rule as GetControlEnabled, applied to the show attribute.
            bool returnVal = true;
            //Check if we are using customized UI
            if (IsUsingDynamicCustomizations() && ResourceMap != null &&
                ResourceMap.Count > 0 && ResourceMap.TryGetValue(Parent, out List<UIResource> custResList)
                && custResList.Count > 0)
            {
                foreach (UIResource custRes in custResList)
                {
                    if (custRes.ResourceName.Equals(ControlName) && custRes.cShow.ToLower() == "n")
                    {
                        returnVal = false;
                    }

                }
            }
            return returnVal;

        }

        //Alter properties of the control
        private void SetControlProperty(DependencyObject parent, UIElement Item, UIResource custRes)
        {
            // Each control branch applies the same three rules. Show "n" sets Hidden, which keeps
            // the layout space. Enable "n" disables the control. A non-empty value replaces the
            // text or content. "Y" never re-shows or re-enables a control, and an empty value
            // leaves its text as it was.
            try
            {
                //Check for Items to customize
                //textbox
                if (Item is TextBox)
                {
                    TextBox itemCtrl = (TextBox)Item;
                    if (custRes.cShow.ToLower() == "n")
                    {
                        itemCtrl.Visibility = Visibility.Hidden;
                    }

                    if (custRes.cEnable.ToLower() == "n")
                    {
                        itemCtrl.IsEnabled = false;
                    }

                    if (custRes.strValue.Length > 0)
                    {
                        itemCtrl.Text = custRes.strValue;
                    }
                }
                else if (Item is TextBlock)
                {
                    TextBlock itemCtrl = (TextBlock)Item;
                    if (custRes.cShow.ToLower() == "n")
                    {
                        itemCtrl.Visibility = Visibility.Hidden;
                    }

                    if (custRes.cEnable.ToLower() == "n")
                    {
                        itemCtrl.IsEnabled = false;
                    }

                    if (custRes.strValue.Length > 0)
                    {
                        itemCtrl.Text = custRes.strValue;
                    }
                }
                else if (Item is Button)
                {
                    Button itemCtrl = (Button)Item;
                    if (custRes.cShow.ToLower() == "n")
                    {
                        itemCtrl.Visibility = Visibility.Hidden;
                    }

                    if (custRes.cEnable.ToLower() == "n")
                    {
                        itemCtrl.IsEnabled = false;
                    }

                    if (custRes.strValue.Length > 0)
                    {
                        // Replaces whatever Content the button had with the plain string.
                        itemCtrl.Content = custRes.strValue;
                    }
                }

                else if (Item is MenuItem)
                {
                    MenuItem itemCtrl = (MenuItem)Item;
                    if (custRes.cShow.ToLower() == "n")
                    {
                        itemCtrl.Visibility = Visibility.Hidden;
                    }

                    if (custRes.cEnable.ToLower() == "n")
                    {
                        itemCtrl.IsEnabled = false;
                    }

                    if (custRes.strValue.Length > 0)
                    {//Menu Items bring up an unwanted hotkey with characters between 2 underscores
                     //we need to replace _without treating_ as key modifier for hotkeys
                     //so we need to replace it with two underscores
                        int underscoreCount = custRes.strValue.Count(c => c == '_');
                        // Every underscore is doubled, with the replace count equal to the
                        // underscore count, so WPF shows a literal underscore instead of an access
                        // key. For example, "Save_As" becomes "Save__As" and displays as
                        // "Save_As".
                        System.Text.RegularExpressions.Regex underscore = new System.Text.RegularExpressions.Regex(@"_");
                        string newMenuHeader = underscore.Replace(custRes.strValue, "__", underscoreCount);
                        itemCtrl.Header = newMenuHeader;
                    }
                }

                else if (Item is Label)
                {
                    Label itemCtrl = (Label)Item;
                    if (custRes.cShow.ToLower() == "n")
                    {
                        itemCtrl.Visibility = Visibility.Hidden;
                    }

                    if (custRes.cEnable.ToLower() == "n")
                    {
                        itemCtrl.IsEnabled = false;
                    }

                    if (custRes.strValue.Length > 0)
                    {
                        itemCtrl.Content = custRes.strValue;
                    }
                }

                else if (Item is ComboBox)
                {
                    ComboBox itemCtrl = (ComboBox)Item;
                    if (custRes.cShow.ToLower() == "n")
                    {
                        itemCtrl.Visibility = Visibility.Hidden;
                    }

                    if (custRes.cEnable.ToLower() == "n")
                    {
                        itemCtrl.IsEnabled = false;
                    }

                    if (custRes.strValue.Length > 0)
                    {
                        // Sets SelectedItem to the raw string value from the file.
                        itemCtrl.SelectedItem = custRes.strValue;
                    }

                }
                else if (custRes.ResourceName.Equals("Title"))
                {
                    // Reached only when Item is none of the control types above, including null. A
                    // CustomerSupport module gets a prefix: value "Billing" gives "Customer
                    // Support - Billing". An empty value restores the default title resource.
                    Window window = Window.GetWindow(parent);
                    if (window != null)
                    {
                        if (custRes.strValue.Length > 0)
                        {
                            if (custRes.ModuleName != "CustomerSupport")
                            {
                                window.Title = custRes.strValue;
                            }
                            else
                            {
                                window.Title = "Customer Support - " + custRes.strValue;
                            }
                        }
                        else
                        {
                            //Load Default Title
                            window.Title = ELVIRIA.Windows.Client.UI.Properties.Resources.DefaultMessageBoxTitle;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                m_logger.LogError("SetControlProperty Exception: " + e.Message);
            }

        }

        public void SetProgramTitle(DependencyObject dp)
        {
            UIElement Item = UIUtils.FindUIControl(dp, "Title");
            // When no window is found, the title is left unchanged. Otherwise the default title is
            // set first and then replaced by the first entry named Title, in any case, when its
            // value is non-empty.
            Window window = Window.GetWindow(dp);

            //SetDefaultTitle
            if (window != null)
            {
                window.Title = ELVIRIA.Windows.Client.UI.Properties.Resources.DefaultMessageBoxTitle;
            }
            //Check if we are using customized UI
            if (IsUsingDynamicCustomizations() && ResourceMap != null &&
                ResourceMap.Count > 0 && ResourceMap.TryGetValue(dp.GetType().Name, out List<UIResource> custResList))
            {
                // Compares names case-insensitively, unlike the exact match in
                // GetResourceControlText.
                if (custResList.Any(lstObj => lstObj.ResourceName.ToLower().Equals(@"Title".ToLower())))
                {
                    //Resource Mathced Now Check alteration value
                    UIResource custRes = custResList.FirstOrDefault(o => o.ResourceName.ToLower().Equals(@"Title".ToLower()));
                    if (custRes != null && window != null)
                    {
                        if (custRes.strValue.Length > 0)
                        {
                            window.Title = custRes.strValue;
                        }

                    }

                }
            }
        }


        public bool DisableControl(DependencyObject dpObject, string ControlName)
        {
            // True means the control stays enabled. The last matching entry decides, so entries N
            // then Y give true. Only loaded data is checked, not whether the file still exists.
            bool bControlEnabled = true;
            try
            {
                if (ResourceMap != null && ResourceMap.Count > 0)
                {
                    string objName = string.Empty;
                    List<UIResource> custResList;
                    objName = dpObject.GetType().Name;
                    if (ResourceMap.TryGetValue(objName, out custResList) && custResList.Count > 0)
                    {
                        foreach (UIResource custRes in custResList)
                        {
                            if (ControlName == custRes.ResourceName)
                            {
                                if (custRes.cEnable.ToLower() == "n")
                                {
                                    bControlEnabled = false;
                                }
                                else
                                {
                                    bControlEnabled = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.LogError("DisableControl Exception:" + e.Message);

            }
            return bControlEnabled;

        }

        public bool ShowHideControl(DependencyObject dpObject, string ControlName)
        {
            // True means the control stays visible. The last matching entry decides, and only
            // loaded data is checked, as in DisableControl.
            bool bControlVisible = true;

            try
            {
                if (ResourceMap != null && ResourceMap.Count > 0)
                {
                    string objName = string.Empty;
                    List<UIResource> custResList;
                    objName = dpObject.GetType().Name;
                    if (ResourceMap.TryGetValue(objName, out custResList) && custResList.Count > 0)
                    {
                        foreach (UIResource custRes in custResList)
                        {
                            if (ControlName == custRes.ResourceName)
                            {
                                if (custRes.cShow.ToLower() == "n")
                                {
                                    bControlVisible = false;
                                }
                                else
                                {
                                    bControlVisible = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.LogError("ShowHideControl Exception:" + e.Message);
            }
            return bControlVisible;

        }

        /// <summary>
        /// Returns the locked flag, which is false until ProcessUICustomization succeeds.
        /// </summary>
        public bool ExistsCustomAPN()
        {
            return bAPNLocked;
        }

        public string GetTileName(DependencyObject dpObject, string ConnectionName)
        {
            // ConnectionName serves as a resource name, compared case-insensitively. For example,
            // an entry name="wifi" value="Office" with ConnectionName "WiFi" gives "Office". An
            // empty value or no match returns ConnectionName unchanged.
            string TileName = ConnectionName;

            if (IsUsingDynamicCustomizations() && ResourceMap != null && ResourceMap.Count > 0
                && ResourceMap.TryGetValue(dpObject.GetType().Name, out List<UIResource> custResList) && custResList.Any(lstObj => lstObj.ResourceName.ToLower().Equals(ConnectionName.ToLower())))
            {
                //Check for ConnectionName to Modify
                UIResource custRes = custResList.FirstOrDefault(o => o.ResourceName.ToLower().Equals(ConnectionName.ToLower()));
                if (custRes != null && custRes.strValue.Length > 0)
                {
                    TileName = custRes.strValue;
                }
            }
            return TileName;
        }

        public bool LoadHelpDeskNumbers(out IDictionary<string, IList<HelpDeskNumber>> countryToNumbersMap)
        {
            // Validates and reads the file again on every call. It returns true in every case, so
            // an empty map stands for failed validation, a parse error, or no numbers.
            var dict = new Dictionary<string, IList<HelpDeskNumber>>();
            if (m_validator.Validate(GetXmlFilePath(), GetXsdFilePath()))
            {
                // Starts empty, so the copy loop below does nothing after a parse exception.
                Dictionary<string, List<customHelpDesk>> groupedHelpDeskNumbers = new Dictionary<string, List<customHelpDesk>>();
                try
                {

                    XDocument doc;
                    // The using block closes the file even if Load throws. The query below takes
                    // each country under a module's customized_helpdesk_numbers element and makes
                    // one entry per helpdesk child. Missing attributes become "", literal \n
                    // sequences in descriptions become line breaks, and entries are grouped by
                    // country name.
                    using (StreamReader reader = File.OpenText(GetXmlFilePath()))
                    {
                        doc = XDocument.Load(reader);
                    }

                    //map all resources based on name value
                    groupedHelpDeskNumbers = doc.Descendants("user_interface").Elements("module").Elements("customized_helpdesk_numbers").Elements("country")
                        .SelectMany(country => country.Elements("helpdesk"), (country, helpdesk) => new customHelpDesk { Country = country.Attribute("name").Value, Description = helpdesk.Attributes("description").Any() ? helpdesk.Attribute("description").Value.Replace(@"\n", Environment.NewLine) : "", PhoneNumber = helpdesk.Attributes("phonenumber").Any() ? helpdesk.Attribute("phonenumber").Value : "" })
                        .ToList().GroupBy(customHelpDeskNumber => customHelpDeskNumber.Country).Select(g => g).ToDictionary(x => x.Key, x => x.ToList());

                }
                catch (Exception e)
                {
                    m_logger.LogError("Exception reading the XML file " + e.Message);
                }

                // Copies each entry into a plain HelpDeskNumber, dropping Country, which survives
                // only as the dictionary key. Each list is stored read-only.
                foreach (var key in groupedHelpDeskNumbers.Keys)
                {
                    List<HelpDeskNumber> numbers = new List<HelpDeskNumber>();
                    foreach (customHelpDesk obj in groupedHelpDeskNumbers[key])
                    {
                        HelpDeskNumber hdObject = new HelpDeskNumber();
                        hdObject.PhoneNumber = obj.PhoneNumber;
                        hdObject.Description = obj.Description;
                        numbers.Add(hdObject);
                    }

                    if (numbers.Count > 0)
                    {
                        dict[key] = numbers.AsReadOnly();
                    }
                }

            }

            // The caller gets a read-only wrapper over the collected dictionary.
            countryToNumbersMap = new ReadOnlyDictionary<string, IList<HelpDeskNumber>>(dict);
            return true;
        }

        /// <summary>
        /// Reflects the flag set by ProcessUICustomization, not LoadHelpDeskNumbers. It is true
        /// whenever the element exists, even if it holds no numbers.
        /// </summary>
        public bool ExistsCutomHelpDeskNumbers()
        {
            return bHelpdeskExists;
        }

        /// <summary>
        /// True once a successful load found any lpe_rules element.
        /// </summary>
        public bool ExistsLPERules()
        {
            return bLPERulesExists;
        }

    }//class ends here



    /// <summary>
    /// One resource element from the file. The constructor defaults match those the parser uses for
    /// missing attributes. cShow and cEnable are compared with "n" case-insensitively, and any
    /// other value counts as yes.
    /// </summary>
    internal class UIResource
    {
        public string ResourceName;
        public string ModuleName;
        public string strValue;
        public string cEnable;
        public string cShow;

        public UIResource()
        {
            ResourceName = "";
            ModuleName = "";
            strValue = "";
            cEnable = "Y";
            cShow = "Y";
        }

    }

    /// <summary>
    /// Adds the country name, used only as the grouping key while parsing helpdesk numbers.
    /// </summary>
    internal class customHelpDesk : HelpDeskNumber
    {
        public string Country { get; set; }
    }



}
