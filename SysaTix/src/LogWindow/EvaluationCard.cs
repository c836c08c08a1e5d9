/*
 * Models an evaluation card: a list view item that carries a data type, a unit and a linear
 * scaling between a digital raw range and a physical range. Cards are stored as "Card" elements
 * under an "EvaluationCards" root. The combined LoadList reads the user's card file from the
 * application data folder and then the standard card file next to the program, with user cards
 * first. AppendToFile and Save write only to the user file. The static constructor fills the list
 * of the three raw-data identifications.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SysaTix.LogWindow
{
    /// <summary>
    /// Liste für die Auswertungskarten
    /// </summary>
    public class EvaluationCard : ListViewItem
    {
        /// <summary>
        /// Filled by the static constructor with the three raw-data identifications below, so it
        /// has these entries before any card is built.
        /// </summary>
        public static List<string> standardCards = new List<string>();
        public static string IntRawData = "Int32 (raw data)";
        public static string DoubleRawData = "Double (raw data)";
        public static string BoolRawData = "Bool (raw data)";

        public string Unit;
        public string DataType;
        public double PhysMaxValue;
        public long DigiMaxValue;
        public double PhysMinValue;
        public long DigiMinValue;

        /// <summary>
        /// Writing this field directly skips the setter of Identification, so Text is not updated
        /// to match.
        /// </summary>
        public string identification;

        //identification ist gleichzeitig text
        public string Identification
        {
            get { return identification; }
            set
            {
                identification = value;
                // Identification doubles as the visible list view text, so the two are set
                // together.
                Text = value;
            }
        }

        /// <summary>
        /// potentielle Physischer Offset
        /// </summary>
        public double PhysOffset
        {
            // Physical span, e.g. max 100 and min -20 give 120.
            get { return PhysMaxValue - PhysMinValue; }
        }

        /// <summary>
        /// potentielle Digitaloffset
        /// </summary>
        public double DigiOffset
        {
            // A zero digital span is replaced by 1 so that K never divides by zero; e.g. digital
            // max 4095 and min 0 give 4095.
            get { return DigiMaxValue - DigiMinValue == 0 ? 1 : DigiMaxValue - DigiMinValue; }
        }

        /// <summary>
        /// Faktor für physischen Offset/Digitalen Offset = K
        /// </summary>
        public double K
        {
            // Physical units per digital step: with the examples above, 120 / 4095 ≈ 0.0293.
            get { return PhysOffset / DigiOffset; }
        }

        /// <summary>
        /// Dateinam indem die EvaluationCard gespeichert wird
        /// </summary>
        public static string EvalCardsFile
        {
            get { return Path.Combine(Application.UserAppDataPath, "evalCards.xml"); }
        }

        /// <summary>
        /// The standard cards ship beside the exe, not in the user data folder.
        /// </summary>
        public static string EvalStandardCardsFile => Path.Combine(ApplicationSettings.App.Dir, "evalCardStandardValues.xml");

        static EvaluationCard()
        {
            standardCards.Add(IntRawData);
            standardCards.Add(DoubleRawData);
            standardCards.Add(BoolRawData);
        }

        public EvaluationCard(string identification, string dataType, double physMaxValue, long digiMaxValue, double physMinValue, long digiMinValue, string unit)
        {
            Identification = identification;
            Text = identification;
            DataType = dataType;
            PhysMaxValue = physMaxValue;
            DigiMaxValue = digiMaxValue;
            PhysMinValue = physMinValue;
            DigiMinValue = digiMinValue;
            Unit = unit;
        }

        /// <summary>
        /// Hängt diese EvaluationCard an die Standarddatei an.
        /// </summary>
        public void AppendToFile()
        {
            XElement evalCardTree;
            try
            {
                // A missing or unreadable user file starts a new empty root, so the first append
                // creates the file.
                evalCardTree = XElement.Load(EvalCardsFile);
            }
            catch
            {
                evalCardTree = new XElement("EvaluationCards");
            }
            XElement nCard = new XElement("Card", new XAttribute("Identification", Identification),
                new XAttribute("DataType", DataType),
                new XAttribute("PhysicalMaxValue", PhysMaxValue),
                new XAttribute("DigitalMaxValue", DigiMaxValue),
                new XAttribute("PhysicalMinValue", PhysMinValue),
                new XAttribute("DigitalMinValue", DigiMinValue),
                new XAttribute("Unit", Unit));
            // AddFirst puts the newest card at the top, so LoadList returns recently appended
            // cards first.
            evalCardTree.AddFirst(nCard);
            evalCardTree.Save(EvalCardsFile);
        }

        /// <summary>
        /// Lädt die evluationCards aus der Standarddateiz
        /// </summary>
        /// <returns></returns>
        public static List<EvaluationCard> LoadStandardList()
        {
            string File = EvalStandardCardsFile;

            var list = LoadList(File);

            return list;
        }

        /// <summary>
        /// die gespeicherten EvluationCards aus einer Datei werden geladen und als liste übergeben.
        /// </summary>
        /// <param name="File"></param>
        /// <returns></returns>
        public static List<EvaluationCard> LoadList(string File)
        {
            XElement evalCardTree;
            try
            {
                evalCardTree = XElement.Load(File);
            }
            catch
            {
                // Only the user card file is recreated as an empty file on a load failure; any
                // other path, including the standard file, makes the method return null, so
                // callers must check for it.
                if (File == EvalCardsFile)
                {
                    evalCardTree = new XElement("EvaluationCards");
                    evalCardTree.Save(File);
                }
                else
                {
                    return null;
                }
            }

            // Descendants finds Card elements at any depth. A card with a missing attribute or a
            // number that does not parse throws out of the whole method, not just for that card.
            List<XElement> cards = new List<XElement>(evalCardTree.Descendants("Card"));
            List<EvaluationCard> evalcards = new List<EvaluationCard>();
            foreach (XElement card in cards)
            {
                // Numbers are parsed with the invariant culture, which matches the
                // culture-independent text XAttribute writes for double and long values.
                evalcards.Add(new EvaluationCard(card.Attribute("Identification").Value, card.Attribute("DataType").Value,
                    double.Parse(card.Attribute("PhysicalMaxValue").Value, CultureInfo.InvariantCulture), long.Parse(card.Attribute("DigitalMaxValue").Value, CultureInfo.InvariantCulture),
                    double.Parse(card.Attribute("PhysicalMinValue").Value, CultureInfo.InvariantCulture), long.Parse(card.Attribute("DigitalMinValue").Value, CultureInfo.InvariantCulture),
                    card.Attribute("Unit").Value));
            }
            return evalcards;
        }

        /// <summary>
        /// Lädt die EvluationCards aus der Standarddatei und der Datei für die Bearbeiteten EvluationCards
        /// </summary>
        /// <returns></returns>
        public static List<EvaluationCard> LoadList()
        {
            // The user list is never null here, because a failed load of the user file is replaced
            // by an empty file. Its cards come first, so a Find by identification returns a user
            // card before a standard card with the same name.
            List<EvaluationCard> preList = LoadList(EvalCardsFile);
            List<EvaluationCard> standardList = LoadList(EvalStandardCardsFile);
            if (standardList != null)
                preList.AddRange(standardList);
            return preList;
        }

        /// <summary>
        /// Speichert die angegebenen EvluationCards in die EvaluationCardsFile Datei
        /// </summary>
        /// <param name="evalCards"></param>
        public static void Save(System.Collections.ObjectModel.ReadOnlyCollection<EvaluationCard> evalCards)
        {
            // The file is rebuilt from scratch, so cards not in evalCards are dropped; AddFirst
            // reverses the order, e.g. A, B, C is written as C, B, A.
            XElement evalCardTree = new XElement("EvaluationCards");
            foreach (EvaluationCard card in evalCards)
            {
                XElement nCard = new XElement("Card", new XAttribute("Identification", card.Identification),
                    new XAttribute("DataType", card.DataType),
                    new XAttribute("PhysicalMaxValue", card.PhysMaxValue),
                    new XAttribute("DigitalMaxValue", card.DigiMaxValue),
                    new XAttribute("PhysicalMinValue", card.PhysMinValue),
                    new XAttribute("DigitalMinValue", card.DigiMinValue),
                    new XAttribute("Unit", card.Unit));
                evalCardTree.AddFirst(nCard);
            }
            evalCardTree.Save(EvalCardsFile);
        }
    }

}
