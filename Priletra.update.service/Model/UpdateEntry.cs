using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Priletra.update.service.Model {
    /// <summary>
    /// XmlSerializer writes enum attributes by member name, so renaming a member of the nested
    /// enums breaks reading existing files. Status, Mode and UpdateMode have no ShouldSerialize
    /// method and are always written, even at their defaults.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "UpdateEntry")]
    public class UpdateEntry {
        /// <summary>
        /// Bezeichnung des Update Eintrages
        /// Bsp.: 01-21-00-00
        /// </summary>
        [XmlElement(ElementName = "Name")]
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Name des Produkts. Nur Buchstaben, keine Sonderzeichen. Bsp. LPShLayout
        /// </summary>
        public string Product { get; set; }

        /// <summary>
        /// Version x.y.z.dateiname
        /// </summary>
        [XmlAttribute(AttributeName = "Version")]
        public string Version { get; set; }

        /// <summary>
        /// Größe des Downloads in Byte
        /// </summary>
        [XmlElement(ElementName = "Size")]
        public int? Größe;

        /// <summary>
        /// CRC32 der Datei
        /// </summary>
        public int? CRC;

        /// <summary>
        /// SHA256 der Datei
        /// </summary>
        public string Hash;

        /// <summary>
        /// Status des Updates
        /// </summary>
        [XmlAttribute(AttributeName = "State")]
        public UpdateStatus Status { get; set; } = UpdateStatus.InArbeit;

        /// <summary>
        /// Zeitpunkt der letzten Änderung
        /// </summary>
        public DateTime? Datum { get; set; }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize plus the exact member name to decide whether to
        /// write a member. Renaming the member without renaming the method silently writes it
        /// again. Here a null date is left out entirely.
        /// </summary>
        public bool ShouldSerializeDatum() { return Datum.HasValue; }

        /// <summary>
        /// Direktlink zum Download
        /// </summary>
        [XmlElement(ElementName = "Download")]
        public string URL { get; set; }

        /// <summary>
        /// A whitespace-only URL is also left out, so after a round trip it reads back as null.
        /// </summary>
        public bool ShouldSerializeURL() { return !string.IsNullOrWhiteSpace(URL); }

        /// <summary>
        /// Link zur Beschreibung (Markdown)
        /// </summary>
        [XmlAttribute(AttributeName = "IsDescriptionURL")]
        public bool IstBeschreibungURL { get; set; } = false;
        [XmlElement(ElementName = "Description")]
        /// Beschreibungstext
        public string Beschreibung { get; set; }

        public bool ShouldSerializeBeschreibung() { return !string.IsNullOrWhiteSpace(Beschreibung); }

        /// <summary>
        /// Zielumgebung auf die sich das Update bezieht
        /// </summary>
        [XmlAttribute(AttributeName = "Mode")]
        public UpdateTarget Target { get; set; } = UpdateTarget.Testumgebung;

        /// <summary>
        /// Updatemodus für automatische Updates auf dem Client.
        /// </summary>
        [XmlAttribute(AttributeName = "UpdateMode")]
        public AutoUpdateMode UpdateMode { get; set; } = AutoUpdateMode.None;

        /// <summary>
        /// Updatepriorität
        /// </summary>
        [XmlAttribute(AttributeName = "Priority")]
        public UpdatePriorität Priorität { get; set; } = UpdatePriorität.Keine;

        /// <summary>
        /// Keine is the default, so the Priority attribute only appears for Normal or Hoch. A
        /// missing attribute reads back as Keine.
        /// </summary>
        public bool ShouldSerializePriorität() { return Priorität != UpdatePriorität.Keine; }

        /// <summary>
        /// Beschreibung des Updatestatus
        /// </summary>
        [XmlElement(ElementName = "StateReason")]
        public string StatusGrund { get; set; } = null;

        public bool ShouldSerializeStatusGrund() { return !string.IsNullOrWhiteSpace(StatusGrund); }

        /// <summary>
        /// Kommandozeile die beim Ausführen des Updates benutzt wird
        /// </summary>
        public string CommandLine;

        /// <summary>
        /// Größe is an int, so a download above 2,147,483,647 bytes cannot be stored. A null size
        /// or CRC writes no element at all.
        /// </summary>
        public bool ShouldSerializeGröße() { return Größe.HasValue; }
        public bool ShouldSerializeCRC() { return CRC.HasValue; }
        public bool ShouldSerializeHash() { return !string.IsNullOrWhiteSpace(Hash); }
        /// <summary>
        /// Blank or whitespace-only strings are dropped from the XML, as with URL.
        /// </summary>
        public bool ShouldSerializeCommandLine() { return !string.IsNullOrWhiteSpace(CommandLine); }

        /// <summary>
        /// Ereignisidentifikation für einen Fehler der aufgetreten ist
        /// </summary>
        public string ErrorText;

        public bool ShouldSerializeErrorText() { return !string.IsNullOrWhiteSpace(ErrorText); }

        /// <summary>
        /// Alternativer Downloadlink
        /// </summary>
        [XmlElement(ElementName = "altDownload")]
        public string URL2 { get; set; }

        public bool ShouldSerializeURL2() { return !string.IsNullOrWhiteSpace(URL2); }

        /// <summary>
        /// Verweis auf die Releasenummern der Updates, welche vor diesem Update Installiert sein müssen
        /// </summary>
        public int[] Required { get; set; }

        /// <summary>
        /// No XmlElement attribute, so the element name is the property name.
        /// </summary>
        public string RegistryCondition { get; set; }
        public bool ShouldSerializeRegistryCondition() { return !string.IsNullOrWhiteSpace(RegistryCondition); }

        /// <summary>
        /// Each item becomes a repeated Requirement element directly under UpdateEntry, with no
        /// wrapper element. On deserialization items are added to this preset list, and an empty
        /// list writes nothing.
        /// </summary>
        [XmlElement(ElementName = "Requirement")]
        public System.Collections.Generic.List<RequirementID> RequiredIDs = new System.Collections.Generic.List<RequirementID>();

        /// <summary>
        /// Always written, including 0 for a new entry.
        /// </summary>
        [XmlAttribute(AttributeName = "ID")]
        public int ID { get; set; }

        /// <summary>
        /// Status des Update Eintrages
        /// </summary>
        public enum UpdateStatus {
            /// <summary>
            /// Eintrag in Arbeit
            /// </summary>
            [Description("In Arbeit")]
            InArbeit = 0,

            /// <summary>
            /// Update ist Fertig
            /// </summary>
            [Description("Fertiggestellt")]
            Fertig = 1,

            /// <summary>
            /// Eintrag zurückgezogen
            /// </summary>
            [Description("Zurückgezogen")]
            Zurueckgezogen = 2,
        }

        /// <summary>
        /// Für welche Zielumgebung gilt dieses Update?
        /// </summary>
        public enum UpdateTarget {
            /// <summary>
            /// Nur für die Testumgebung
            /// </summary>
            [Description("Test-Update")]
            Testumgebung = 0,

            /// <summary>
            /// Für manuelle Updates
            /// </summary>
            [Description("Manuelles Update")]
            Manuell = 1,

            /// <summary>
            /// Nach dem langsamen Updatezyklus
            /// </summary>
            [Description("Langsamer Updatezyklus")]
            Langsam = 2,

            /// <summary>
            /// Zum schnellen Updatezyklus gehörig
            /// </summary>
            [Description("Schneller Updatezyklus")]
            Schnell = 3,
        }

        /// <summary>
        /// Modus der bei den Auto Updates angewendet wird
        /// </summary>
        public enum AutoUpdateMode {
            /// <summary>
            /// Keine automatischen Aktualisierungen
            /// </summary>
            [Description("Nicht auf Aktualisierungen prüfen")]
            None = 0,

            /// <summary>
            /// Nur Funktionsupdates
            /// </summary>
            [Description("Langsamer Aktualisierungsmodus (nur Funktionsupdates)")]
            Slow = 1,

            /// <summary>
            /// Alle Updates
            /// </summary>
            [Description("Schneller Aktualisierungsmodus (alle Updates)")]
            Fast = 2,

            /// <summary>
            /// Pilotversionen - nicht für den produktiven Einsatz
            /// </summary>
            [Description("Pilotversionen - nicht für den produktiven Einsatz!")]
            Pilot = 3,

            /// <summary>
            /// 90 and 99 sit well apart from 0 to 3. The XML holds the name, not the number.
            /// </summary>
            [Description("Update vom Administrator Erzwungen!")]
            Force = 90,

            /// <summary>
            /// Entwicklerversionen - nicht für den produktiven Einsatz
            /// </summary>
            [Description("Entwicklermodus - nicht für den produktiven Einsatz!")]
            Test = 99,
        }
        
        /// <summary>
        /// Priorität des Updates
        /// </summary>
        public enum UpdatePriorität {
            /// <summary>
            /// Only Normal and Hoch are written to XML (see ShouldSerializePriorität).
            /// </summary>
            [Description("Keine Priorität")]
            Keine = 0,
            [Description("Normale Priorität")]
            Normal = 1,
            [Description("Hohe Priorität")]
            Hoch = 2,
        }
    }
}
