/*
 * Validates an XML file against an XSD schema with a schema-validating XmlReader, logging each
 * problem and answering with one true or false. A missing file, malformed XML or an unreadable
 * schema ends as false with a logged error instead of an exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using ELVIRIA.Windows.Client.Infrastructure.Log;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    /// <summary>
    /// Checks an XML file against a schema, logging each problem.
    /// </summary>
    public class XMLValidator
    {
        private readonly ILogger m_logger;

        public XMLValidator(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// True only when both files exist and the XML is valid against the schema.
        /// </summary>
        public bool Validate(string xmlPath, string xsdPath)
        {
            if (!File.Exists(xmlPath) || !File.Exists(xsdPath))
            {
                m_logger.LogError("Cannot validate '" + xmlPath + "': it or the schema '" + xsdPath + "' is missing.");
                return false;
            }

            bool valid = true;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add(null, xsdPath);
                settings.ValidationType = ValidationType.Schema;
                // With this handler attached, each schema violation arrives here instead of being
                // thrown, so reading goes on and every violation is logged; the captured flag
                // carries the result out.
                settings.ValidationEventHandler += (sender, e) =>
                {
                    m_logger.LogError("Validation of '" + xmlPath + "': " + e.Message);
                    valid = false;
                };
                using (XmlReader reader = XmlReader.Create(xmlPath, settings))
                {
                    // Validation runs only as nodes are read, so the whole document has to be
                    // consumed.
                    while (reader.Read())
                    {
                    }
                }
            }
            catch (Exception e) when (e is XmlException || e is XmlSchemaException || e is IOException)
            {
                m_logger.LogError("Validation of '" + xmlPath + "' failed: " + e.Message);
                valid = false;
            }
            return valid;
        }
    }
}
