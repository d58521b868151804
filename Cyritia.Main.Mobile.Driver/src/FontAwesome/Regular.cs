/*
 * Holds named single-character strings for an icon font, each a static read-only field read as
 * Regular.Name. The values fall into three kinds. Some are plain ASCII characters that map to
 * themselves. Some are code points in the Unicode Private Use Area, which show an icon only when
 * the text is drawn with a font that defines those glyphs. The rest are standard Unicode symbols
 * that a fallback font may also draw. The class has no methods and no state beyond these fields,
 * so callers pick a field and put its string into text.
 */
namespace Cyritia.Main.Mobile.Driver.FontAwesome;

/// <summary>
/// Being static, the class cannot be instantiated, and its fields are set by the type initializer
/// before first use. Because they are readonly fields and not const, they cannot appear where C#
/// needs a compile-time constant, such as switch case labels or attribute arguments.
/// </summary>
public static class Regular
{
	/// <summary>
	/// A plain space, handy for separating an icon from following text when strings are
	/// concatenated, e.g. Regular.User + Regular.Space + text.
	/// </summary>
	public static readonly string Space = " ";

	public static readonly string Exclamation = "!";

	public static readonly string Hashtag = "#";

	public static readonly string DollarSign = "$";

	public static readonly string Percent = "%";

	public static readonly string Asterisk = "*";

	public static readonly string Plus = "+";

	public static readonly string Hyphen = "-";

	/// <summary>
	/// The digit fields begin with an underscore because a C# identifier cannot start with a digit;
	/// _0 holds the character "0", code point 48.
	/// </summary>
	public static readonly string _0 = "0";

	public static readonly string _1 = "1";

	public static readonly string _2 = "2";

	public static readonly string _3 = "3";

	public static readonly string _4 = "4";

	public static readonly string _5 = "5";

	public static readonly string _6 = "6";

	public static readonly string _7 = "7";

	public static readonly string _8 = "8";

	public static readonly string _9 = "9";

	public static readonly string LessThan = "<";

	/// <summary>
	/// A field named Equals would hide the inherited object.Equals methods and raise compiler
	/// warning CS0108, so this name spells out the symbol.
	/// </summary>
	public static readonly string EqualsSymbol = "=";

	public static readonly string GreaterThan = ">";

	public static readonly string Question = "?";

	public static readonly string At = "@";

	/// <summary>
	/// The lower-case field names hold upper-case letters: a is "A" (code point 65), not "a" (97),
	/// so callers always get capitals.
	/// </summary>
	public static readonly string a = "A";

	public static readonly string b = "B";

	public static readonly string c = "C";

	public static readonly string d = "D";

	public static readonly string e = "E";

	public static readonly string f = "F";

	public static readonly string g = "G";

	public static readonly string h = "H";

	public static readonly string i = "I";

	public static readonly string j = "J";

	public static readonly string k = "K";

	public static readonly string l = "L";

	public static readonly string m = "M";

	public static readonly string n = "N";

	public static readonly string o = "O";

	public static readonly string p = "P";

	public static readonly string q = "Q";

	public static readonly string r = "R";

	public static readonly string s = "S";

	public static readonly string t = "T";

	public static readonly string u = "U";

	public static readonly string v = "V";

	public static readonly string w = "W";

	public static readonly string x = "X";

	public static readonly string y = "Y";

	public static readonly string z = "Z";

	public static readonly string ZeroWidthSpace = "\"";

	public static readonly string FolderClosed = "\uE185";

	public static readonly string Notdef = "\uE1FE";

	/// <summary>
	/// Heart holds the standard symbol U+2665 instead of a Private Use code point. If the icon font
	/// lacks that code point, the platform draws it from another font, so its look can differ from
	/// the neighbouring icons.
	/// </summary>
	public static readonly string Heart = "♥";

	public static readonly string Star = "⭐";

	public static readonly string User = "\uF007";

	public static readonly string Clock = "\uF017";

	public static readonly string RectangleList = "\uF022";

	public static readonly string Flag = "\uF024";

	public static readonly string Bookmark = "\uF02E";

	public static readonly string Image = "\uF03E";

	public static readonly string PenToSquare = "\uF044";

	public static readonly string CircleXmark = "\uF057";

	public static readonly string CircleCheck = "\uF058";

	public static readonly string CircleQuestion = "\uF059";

	public static readonly string Eye = "\uF06E";

	public static readonly string EyeSlash = "\uF070";

	public static readonly string CalendarDays = "\uF073";

	public static readonly string Comment = "\uF075";

	public static readonly string Folder = "\uF07B";

	public static readonly string FolderOpen = "\uF07C";

	public static readonly string ChartBar = "\uF080";

	public static readonly string Comments = "\uF086";

	public static readonly string StarHalf = "\uF089";

	public static readonly string Lemon = "\uF094";

	public static readonly string CreditCard = "\uF09D";

	public static readonly string HardDrive = "\uF0A0";

	public static readonly string HandPointRight = "\uF0A4";

	public static readonly string HandPointLeft = "\uF0A5";

	/// <summary>
	/// HandPointUp is the standard U+261D, not a 0xF0xx value like HandPointRight, HandPointLeft
	/// and HandPointDown around it, so it can render from a different font than its siblings.
	/// </summary>
	public static readonly string HandPointUp = "☝";

	public static readonly string HandPointDown = "\uF0A7";

	public static readonly string Copy = "\uF0C5";

	public static readonly string FloppyDisk = "\uF0C7";

	public static readonly string Square = "■";

	public static readonly string Envelope = "✉";

	public static readonly string Paste = "\uF0EA";

	public static readonly string Lightbulb = "\uF0EB";

	public static readonly string Bell = "\uF0A2";

	public static readonly string Hospital = "\uF0F8";

	public static readonly string SquarePlus = "\uF0FE";

	public static readonly string Circle = "●";

	public static readonly string FaceSmile = "\uF118";

	public static readonly string FaceFrown = "☹";

	public static readonly string FaceMeh = "\uF11A";

	public static readonly string Keyboard = "⌨";

	public static readonly string Calendar = "\uF133";

	public static readonly string CirclePlay = "\uF01D";

	public static readonly string SquareMinus = "\uF146";

	public static readonly string SquareCheck = "☑";

	public static readonly string ShareFromSquare = "\uF045";

	public static readonly string Compass = "\uF14E";

	public static readonly string SquareCaretDown = "\uF150";

	public static readonly string SquareCaretUp = "\uF151";

	public static readonly string SquareCaretRight = "\uF152";

	public static readonly string File = "\uF016";

	public static readonly string FileLines = "\uF0F6";

	public static readonly string ThumbsUp = "\uF087";

	public static readonly string ThumbsDown = "\uF088";

	public static readonly string Sun = "☀";

	public static readonly string Moon = "⏾";

	public static readonly string SquareCaretLeft = "\uF191";

	public static readonly string CircleDot = "\uF192";

	public static readonly string Building = "\uF0F7";

	public static readonly string FilePdf = "\uF1C1";

	public static readonly string FileWord = "\uF1C2";

	public static readonly string FileExcel = "\uF1C3";

	public static readonly string FilePowerpoint = "\uF1C4";

	public static readonly string FileImage = "\uF1C5";

	public static readonly string FileZipper = "\uF1C6";

	public static readonly string FileAudio = "\uF1C7";

	public static readonly string FileVideo = "\uF1C8";

	public static readonly string FileCode = "\uF1C9";

	public static readonly string LifeRing = "\uF1CD";

	public static readonly string PaperPlane = "\uF1D8";

	public static readonly string Futbol = "⚽";

	public static readonly string Newspaper = "\uF1EA";

	public static readonly string BellSlash = "\uF1F6";

	public static readonly string Copyright = "©";

	public static readonly string ClosedCaptioning = "\uF20A";

	public static readonly string ObjectGroup = "\uF247";

	public static readonly string ObjectUngroup = "\uF248";

	public static readonly string NoteSticky = "\uF249";

	public static readonly string Clone = "\uF24D";

	public static readonly string HourglassHalf = "\uF252";

	public static readonly string Hourglass = "⏳";

	public static readonly string HandBackFist = "\uF255";

	public static readonly string Hand = "✋";

	public static readonly string HandScissors = "\uF257";

	public static readonly string HandLizard = "\uF258";

	public static readonly string HandSpock = "\uF259";

	public static readonly string HandPointer = "\uF25A";

	public static readonly string HandPeace = "✌";

	public static readonly string Registered = "®";

	public static readonly string CalendarPlus = "\uF271";

	public static readonly string CalendarMinus = "\uF272";

	public static readonly string CalendarXmark = "\uF273";

	public static readonly string CalendarCheck = "\uF274";

	public static readonly string Map = "\uF278";

	public static readonly string Message = "\uF27A";

	public static readonly string CirclePause = "\uF28B";

	public static readonly string CircleStop = "\uF28D";

	public static readonly string FontAwesome = "\uF2B4";

	public static readonly string Handshake = "\uF2B5";

	public static readonly string EnvelopeOpen = "\uF2B6";

	public static readonly string AddressBook = "\uF2B9";

	public static readonly string AddressCard = "\uF2BB";

	public static readonly string CircleUser = "\uF2BD";

	public static readonly string IdBadge = "\uF2C1";

	public static readonly string IdCard = "\uF2C2";

	public static readonly string WindowMaximize = "\uF2D0";

	public static readonly string WindowMinimize = "\uF2D1";

	public static readonly string WindowRestore = "\uF2D2";

	public static readonly string Snowflake = "❄";

	public static readonly string TrashCan = "\uF014";

	public static readonly string Images = "\uF302";

	public static readonly string Clipboard = "\uF328";

	public static readonly string CircleDown = "\uF01A";

	public static readonly string CircleLeft = "\uF190";

	public static readonly string CircleRight = "\uF18E";

	public static readonly string CircleUp = "\uF01B";

	public static readonly string Gem = "\uF3A5";

	public static readonly string MoneyBill1 = "\uF3D1";

	public static readonly string RectangleXmark = "\uF2D4";

	/// <summary>
	/// The six chess fields hold the Unicode black chess symbols U+265A to U+265F; they are listed
	/// in alphabetical order of their names, not in code point order.
	/// </summary>
	public static readonly string ChessBishop = "♝";

	public static readonly string ChessKing = "♚";

	public static readonly string ChessKnight = "♞";

	public static readonly string ChessPawn = "♟";

	public static readonly string ChessQueen = "♛";

	public static readonly string ChessRook = "♜";

	public static readonly string SquareFull = "⬛";

	public static readonly string CommentDots = "\uF27B";

	/// <summary>
	/// From here to the end, the code points rise on every line, from 0xF4DA to 0xF5C8, so a new
	/// value in this range keeps the numeric order if it is inserted by code point.
	/// </summary>
	public static readonly string FaceSmileWink = "\uF4DA";

	public static readonly string FaceAngry = "\uF556";

	public static readonly string FaceDizzy = "\uF567";

	public static readonly string FaceFlushed = "\uF579";

	public static readonly string FaceFrownOpen = "\uF57A";

	public static readonly string FaceGrimace = "\uF57F";

	public static readonly string FaceGrin = "\uF580";

	public static readonly string FaceGrinWide = "\uF581";

	public static readonly string FaceGrinBeam = "\uF582";

	public static readonly string FaceGrinBeamSweat = "\uF583";

	public static readonly string FaceGrinHearts = "\uF584";

	public static readonly string FaceGrinSquint = "\uF585";

	public static readonly string FaceGrinSquintTears = "\uF586";

	public static readonly string FaceGrinStars = "\uF587";

	public static readonly string FaceGrinTears = "\uF588";

	public static readonly string FaceGrinTongue = "\uF589";

	public static readonly string FaceGrinTongueSquint = "\uF58A";

	public static readonly string FaceGrinTongueWink = "\uF58B";

	public static readonly string FaceGrinWink = "\uF58C";

	public static readonly string FaceKiss = "\uF596";

	public static readonly string FaceKissBeam = "\uF597";

	public static readonly string FaceKissWinkHeart = "\uF598";

	public static readonly string FaceLaugh = "\uF599";

	public static readonly string FaceLaughBeam = "\uF59A";

	public static readonly string FaceLaughSquint = "\uF59B";

	public static readonly string FaceLaughWink = "\uF59C";

	public static readonly string FaceMehBlank = "\uF5A4";

	public static readonly string FaceRollingEyes = "\uF5A5";

	public static readonly string FaceSadCry = "\uF5B3";

	public static readonly string FaceSadTear = "\uF5B4";

	public static readonly string FaceSmileBeam = "\uF5B8";

	public static readonly string StarHalfStroke = "\uF5C0";

	public static readonly string FaceSurprise = "\uF5C2";

	/// <summary>
	/// This is the highest code point in the class, 0xF5C8 = 62920, still below 0xF8FF, the top of
	/// the Private Use Area.
	/// </summary>
	public static readonly string FaceTired = "\uF5C8";
}
