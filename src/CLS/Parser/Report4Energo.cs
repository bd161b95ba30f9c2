/*
 * Reads a report from an XML file with XmlSerializer into plain text properties. Load opens the
 * file and deserializes one Report4Energo whose header fields are strings. The rows of the first
 * two blocks arrive as lists of ReportBlock1 and ReportBlock2, and the third block arrives as one
 * ReportBlock3. Nothing is parsed as a number or a date at this stage, so a malformed amount
 * passes Load and fails only when the text is converted later.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ERespondent.CLS.Parser
{
    /// <summary>
    /// A report read from an XML file whose elements carry the names of these members; values are
    /// kept as text and converted by XmlFileReport.ImportReport.
    /// </summary>
    public class Report4Energo
    {
        public string Code { get; set; }
        public string NameOrganization { get; set; }
        public string Year { get; set; }
        public string Quarter { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Null when the file has no element for this list, because the property has no
        /// initializer; an empty element gives an empty list.
        /// </summary>
        public List<ReportBlock1> RawDataBlock1 { get; set; }
        public List<ReportBlock2> RawDataBlock2 { get; set; }
        /// <summary>
        /// A single object rather than a list, because the third block is one record; it stays null
        /// when its element is missing.
        /// </summary>
        public ReportBlock3 ReportObjBlock3 { get; set; }

        /// <summary>Throws InvalidOperationException when the file is not such a report.</summary>
        public static Report4Energo Load(string path)
        {
            // File.OpenRead throws on a missing path before any parsing, and the using block
            // closes the file even when Deserialize throws.
            using (var stream = File.OpenRead(path))
            {
                // A new serializer is built for the root type on every call. Elements it does not
                // recognise are skipped, so only well-formed XML with the expected root element
                // decides whether the file loads.
                return (Report4Energo)new XmlSerializer(typeof(Report4Energo)).Deserialize(stream);
            }
        }
    }

    /// <summary>
    /// One row of the first block; every field, dates and amounts included, is held as text.
    /// </summary>
    public class ReportBlock1
    {
        public string Przplan { get; set; }
        public string Przitogmer { get; set; }
        public string Przitogo { get; set; }
        public string Idnapres { get; set; }
        public string Nppmer { get; set; }
        public string NameEvent { get; set; }
        public string Datevnedre { get; set; }
        public string Vol { get; set; }
        public string Fec1 { get; set; }
        public string Fec2 { get; set; }
        public string Fz0 { get; set; }
        public string Fz1 { get; set; }
        public string Fz2 { get; set; }
        public string Fz3 { get; set; }
        public string Fz4 { get; set; }
        public string Fz5 { get; set; }
        public string Fz6 { get; set; }
    }

    /// <summary>
    /// One row of the second block. It shares its first seven fields with ReportBlock1, has its own
    /// fields after them, and ends at Fz5 rather than Fz6.
    /// </summary>
    public class ReportBlock2
    {
        public string Przplan { get; set; }
        public string Przitogmer { get; set; }
        public string Przitogo { get; set; }
        public string Idnapres { get; set; }
        public string Nppmer { get; set; }
        public string NameEvent { get; set; }
        public string Datevnedre { get; set; }
        public string Idvidtopld { get; set; }
        public string Idvidtoplp { get; set; }
        public string Voltopl { get; set; }
        public string Stoimtopl { get; set; }
        public string Mvt { get; set; }
        public string Stoimmvt { get; set; }
        public string Fz0 { get; set; }
        public string Fz1 { get; set; }
        public string Fz2 { get; set; }
        public string Fz3 { get; set; }
        public string Fz4 { get; set; }
        public string Fz5 { get; set; }
    }

    /// <summary>
    /// The third block's single record: six Plan values, six Fakt values and four Percent values,
    /// all as text.
    /// </summary>
    public class ReportBlock3
    {
        public string Plan1 { get; set; }
        public string Plan2 { get; set; }
        public string Plan3 { get; set; }
        public string Plan4 { get; set; }
        public string Plan5 { get; set; }
        public string Plan6 { get; set; }
        public string Fakt1 { get; set; }
        public string Fakt2 { get; set; }
        public string Fakt3 { get; set; }
        public string Fakt4 { get; set; }
        public string Fakt5 { get; set; }
        public string Fakt6 { get; set; }
        public string Percent1 { get; set; }
        public string Percent2 { get; set; }
        public string Percent3 { get; set; }
        public string Percent4 { get; set; }
    }
}
