/*
 * Declares the shared enumerations and one event delegate used across the namespace; none of them
 * holds behaviour, only numeric codes.
 */
using System;

namespace Calviria
{
	public enum _state { IDLE, ACTIVE, IDLE_COMPLETE }

	/// <summary>
	/// Values are the signs themselves, so an int comparison result of -1, 0 or 1 casts directly to
	/// a member.
	/// </summary>
	enum Sign { Negative = -1, Zero = 0, Positive = 1 }

	/// <summary>
	/// Members after the first take implicit consecutive values, so OpenPunctuation is 0 and
	/// UnknownBreak is 28; inserting a member renumbers everything after it.
	/// </summary>
	enum break_class : uint
	{
		OpenPunctuation = 0, ClosePunctuation, Quotation, Glue, NonStarter, Exclamation, BreakSymbol,
		InfixSeparator,     PrefixNumeric, PostfixNumeric, Numeric, Alphabetic, Ideographic, Inseparable,
		Hyphen,     BreakAfter, BreakBefore, BreakBothSides, ZeroWidthSpace, CombiningMark, Ambiguous,
		MandatoryBreak,     ContingentBreak, CarriageReturn, LineFeed, ComplexContext, SurrogateCharacter, Space, UnknownBreak
	};

	/// <summary>
	/// Numbered consecutively from 0, giving Unassigned the value 30.
	/// </summary>
	enum char_class : uint
	{
		Control = 0, Format, PrivateUse, Surrogate, LowercaseLetter,
		ModifierLetter, OtherLetter, TitlecaseLetter, UppercaseLetter, SpacingCombiningMark,
		EnclosingMark, NonSpacingMark, DecimalDigitNumber, LetterNumber, OtherNumber,
		ConnectorPunctuation, DashPunctuation, ClosingPunctuation, FinalQuotePunctuation, InitialQuotePunctuation,
		OtherPunctuation, OpeningPunctuation, CurrencySymbol, ModifierSymbol, MathSymbol,
		OtherSymbol, LineSeparator, ParagraphSeparator, SpaceSeparator, UnknownCategory, Unassigned
	};


	public delegate void selnorix_complete_handler(object sender, EventArgs e);


    enum doctype
    {
        DOC_TYPE_XML = 0,
        DOC_TYPE_HTML = 1
    }

    enum script : uint
    {
        id_scr_LATIN = 0, id_scr_GREEK, id_scr_CYRILLIC, id_scr_ARMENIAN,
        id_scr_HEBREW, id_scr_ARABIC, id_scr_SYRIAC, id_scr_THAANA,
        /// <summary>
        /// Gurmukhi is fixed at 11 while Bengali is 9, so no member holds 10 and the members after
        /// Gurmukhi continue from 12.
        /// </summary>
        id_scr_DEVANAGARI, id_scr_BENGALI, Gurmukhi = 11, id_scr_GUJARATI,
        Oriya, id_scr_TAMIL, id_scr_TELUGU, id_scr_KANNADA,
        id_scr_MALAYALAM, id_scr_SINHALA, id_scr_THAI, Lao,
        id_scr_TIBETAN, id_scr_MYANMAR, id_scr_GEORGIAN, id_scr_HANGUL,
        id_scr_ETHIOPIC, id_scr_CHEROKEE, id_scr_CANADIAN_ABORIGINAL, id_scr_OGHAM,
        id_scr_RUNIC, id_scr_KHMER, id_scr_MONGOLIAN, id_scr_HIRAGANA,
        id_scr_KATAKANA, id_scr_BOPOMOFO, Han, Yi,
        id_scr_OLD_ITALIC, id_scr_GOTHIC, id_scr_DESERET, id_scr_INHERITED, id_scr_COMMON
    };

    enum node_type
    {

        /// <summary>
        /// Values 1, 3 and 9 follow the DOM nodeType numbering.
        /// </summary>
        NODE_ELEMENT = 1,
        NODE_TEXT = 3,
        NODE_DOCUMENT = 9
    };


    /// <summary>
    /// Consecutive from 0, so NOBOUNDS is 4.
    /// </summary>
    enum token_expr_op : uint { _BOUNDS_, _JOIN_L, _JOIN_R, _JOIN_ALL, NOBOUNDS };
}
