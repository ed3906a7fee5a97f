/*
 * Sorts each UTF-16 character of a string into a script value by testing its numeric code against
 * fixed code-point ranges, and separately marks ten of those scripts. get_scrs walks the string
 * and calls the private get_scr once per character, so the result array lines up index for index
 * with the input. get_scr runs its range tests block by block from top to bottom and returns on
 * the first match; a value no block accepts ends as id_scr_COMMON. check_for_bounds takes any
 * script value and answers only from a fixed list. No state is kept between calls, so the methods
 * can be called in any order.
 */
using System;

namespace Calviria
{
    /// <summary>
    /// Holds no fields; every method works only on its argument.
    /// </summary>
    class ScriptLookup
    {
        /// <summary>
        /// Each character is classified on its own, with no look at its neighbours. For "Aé5" the
        /// result is id_scr_LATIN, id_scr_LATIN, id_scr_COMMON, because 0x41 and 0xE9 fall in Latin
        /// ranges and 0x35 matches no block. An empty string gives an empty array. A null string
        /// throws at the first read of Length, before any array is made.
        /// </summary>
        public script[] get_scrs(string in_string)
        {
            // The array is sized to the number of UTF-16 code units, so a character stored as a
            // surrogate pair takes two slots.
            script[] out_scripts = new script[in_string.Length];
            for (int i = 0; i < in_string.Length; i++)
            {
                // Convert.ToInt32 on a char yields its code unit, always 0 to 0xFFFF. So the tests
                // in get_scr above 0xFFFF (Han extensions, id_scr_OLD_ITALIC, id_scr_GOTHIC,
                // id_scr_DESERET, the high inherited ranges) are never reached from here. Each
                // surrogate half matches no block and comes back as id_scr_COMMON.
                int c = Convert.ToInt32(in_string[i]);
                // Fills the slot with the same index as the character, so positions in the output
                // match positions in the input.
                out_scripts[i] = get_scr(c);
            }

            return out_scripts;
        }

        /// <summary>
        /// Makes no lookup of its own; the answer depends only on whether the argument is one of
        /// the ten values tested below.
        /// </summary>
        public bool check_for_bounds(script in_scid)
        {
            // Exactly these ten values give false: id_scr_THAI, Lao, id_scr_MYANMAR,
            // id_scr_HANGUL, id_scr_KHMER, id_scr_HIRAGANA, id_scr_KATAKANA, id_scr_BOPOMOFO, Han
            // and Yi. Five of them are spelled without the id_scr_ prefix, so a search for that
            // prefix alone misses them.
            if (in_scid == script.id_scr_THAI
                || in_scid == script.Lao
                || in_scid == script.id_scr_MYANMAR
                || in_scid == script.id_scr_HANGUL
                || in_scid == script.id_scr_KHMER
                || in_scid == script.id_scr_HIRAGANA
                || in_scid == script.id_scr_KATAKANA
                || in_scid == script.id_scr_BOPOMOFO
                || in_scid == script.Han
                || in_scid == script.Yi
                )
                return false;
            // Every other value returns true, including id_scr_COMMON and id_scr_INHERITED.
            return true;
        }

        /// <summary>
        /// Takes an int, so it accepts values above 0xFFFF even though get_scrs never passes one.
        /// The blocks are tried in source order and the first match returns. Inside each condition
        /// &amp;&amp; binds tighter than ||, so a pair like "v &gt;= a &amp;&amp; v &lt;= b" split
        /// across two lines is still one closed range.
        /// </summary>
        private script get_scr(int v)
        {
            // Adjacent pieces such as 0xf8–0x1ba, 0x1bb, 0x1bc–0x1bf and 0x1c0–0x1c3 join into one
            // run from 0xf8 to 0x1c3. The gaps matter: 0xD7 lies between 0xd6 and 0xd8, fails
            // every later test too, and returns id_scr_COMMON.
            if (v >= 0x041 && v <= 0x05a
                || v >= 0x061 && v <= 0x07a
                || v == 0x0aa || v == 0x0ba 
                || v >= 0x0c0 && v <= 0x0d6 
                || v >= 0x0d8 && v <= 0x0f6 
                || v >= 0x0f8 && v <= 0x1ba 
                || v == 0x1bb
                || v >= 0x1bc && v <= 0x1bf 
                || v >= 0x1c0 && v <= 0x1c3 
                || v >= 0x1c4 && v <= 0x21f 
                || v >= 0x222 && v <= 0x233 
                || v >= 0x250 && v <= 0x2ad 
                || v >= 0x2b0 && v <= 0x2b8 
                || v >= 0x2e0 && v <= 0x2e4 
                || v >= 0x1e00 && v <= 0x1e9b 
                || v >= 0x1ea0 && v <= 0x1ef9 
                || v == 0x207f 
                || v >= 0x212a && v <= 0x212b 
                || v >= 0xfb00 && v <= 0xfb06 
                || v >= 0xff21 && v <= 0xff3a 
                || v >= 0xff41 && v <= 0xff5a
                )
                return script.id_scr_LATIN;

            // Greek runs only after Latin has failed. 0x387 sits between the single value 0x386
            // and the range 0x388–0x38a, so it is not Greek; it matches no later block either and
            // ends as id_scr_COMMON.
            if (v == 0x0b5
                || v == 0x37a 
                //Greek letters according to unicode spec
                || v == 0x0386
                || v >= 0x0388 && v <= 0x038a
                || v == 0x038c 
                || v >= 0x038e && v <= 0x03a1
                || v >= 0x03a3 && v <= 0x03ce
                || v >= 0x03d0 && v <= 0x03d7
                || v >= 0x03da && v <= 0x03f5
                || v >= 0x1f00 && v <= 0x1f15
                || v >= 0x1f18 && v <= 0x1f1d
                || v >= 0x1f20 && v <= 0x1f45
                || v >= 0x1f48 && v <= 0x1f4d
                || v >= 0x1f50 && v <= 0x1f57
                || v == 0x1f59
                || v == 0x1f5b
                || v == 0x1f5d
                || v >= 0x1f5f && v <= 0x1f7d
                || v >= 0x1f80 && v <= 0x1fb4
                || v >= 0x1fb6 && v <= 0x1fbc
                || v == 0x1fbe
                || v >= 0x1fc2 && v <= 0x1fc4
                || v >= 0x1fc6 && v <= 0x1fcc
                || v >= 0x1fd0 && v <= 0x1fd3
                || v >= 0x1fd6 && v <= 0x1fdb
                || v >= 0x1fe0 && v <= 0x1fec
                || v >= 0x1ff2 && v <= 0x1ff4
                || v >= 0x1ff6 && v <= 0x1ffc
                || v == 0x2126
                )
                return script.id_scr_GREEK;

            // 0x482 falls between 0x481 and 0x483 and ends as id_scr_COMMON. 0x488 is skipped
            // here, because the next range starts at 0x48c, and is caught by the inherited test
            // near the end of the method.
            if (v >= 0x0400 && v <= 0x0481 
                || v >= 0x0483 && v <= 0x0486 
                || v >= 0x048c && v <= 0x04c4 
                || v == 0x04c7 
                || v == 0x04c8 
                || v >= 0x04cb && v <= 0x04cc 
                || v >= 0x04d0 && v <= 0x04f5 
                || v >= 0x04f8 && v <= 0x04f9
                )
                return script.id_scr_CYRILLIC;

            // The second and third ranges are split across lines but group as 0x561–0x587 and
            // 0xfb13–0xfb17. 0x557 and 0x558 sit between the first range and 0x559, so they fall
            // through to id_scr_COMMON.
            if (v >= 0x0531 && v <= 0x0556 
                || v == 0x0559 
                || v >= 0x0561 
                && v <= 0x0587 
                || v >= 0xfb13 
                && v <= 0xfb17
                )
                return script.id_scr_ARMENIAN;
            
            // 0xfb1e lies between 0xfb1d and 0xfb1f, so Hebrew rejects it. The inherited test
            // later lists 0xfb1e by itself, so it returns id_scr_INHERITED. 0xfb3d, 0xfb3f, 0xfb42
            // and 0xfb45 fall in gaps here and reach id_scr_COMMON.
            if (v >= 0x05d0 && v <= 0x05ea 
                || v >= 0x05f0 
                && v <= 0x05f2 
                || v == 0xfb1d 
                || v >= 0xfb1f && v <= 0xfb28 
                || v >= 0xfb2a 
                && v <= 0xfb36 
                || v >= 0xfb38 && v <= 0xfb3c 
                || v == 0xfb3e 
                || v == 0xfb40 
                || v == 0xfb41 
                || v == 0xfb43 
                || v == 0xfb44 
                || v >= 0xfb46 
                && v <= 0xfb4f
                )
                return script.id_scr_HEBREW;

            // The accepted ranges stop at 0x64a and start again at 0x671. Values 0x64b–0x655 are
            // therefore left to the inherited test, while 0x660 matches nothing and becomes
            // id_scr_COMMON.
            if (v >= 0x0621 && v <= 0x063a
                || v >= 0x0641 && v <= 0x064a 
                || v >= 0x0671 && v <= 0x06d3 
                || v == 0x06d5 
                || v >= 0x06e5 && v <= 0x06e6 
                || v >= 0x06fa && v <= 0x06fc 
                || v >= 0xfb50 && v <= 0xfbb1 
                || v >= 0xfbd3 && v <= 0xfd3d 
                || v >= 0xfd50 && v <= 0xfd8f 
                || v >= 0xfd92 && v <= 0xfdc7 
                || v >= 0xfdf0 && v <= 0xfdfb 
                || v >= 0xfe70 && v <= 0xfe72 
                || v == 0xfe74 
                || v >= 0xfe76 && v <= 0xfefc
                )
                return script.id_scr_ARABIC;

            // The single values 0x710 and 0x711 and the range 0x712–0x72c together cover
            // 0x710–0x72c without a gap. 0x72d–0x72f fall through.
            if (v == 0x710 
                || v == 0x711 
                || v >= 0x712 && v <= 0x72c 
                || v >= 0x730 && v <= 0x74a
                )
                return script.id_scr_SYRIAC;

            // One closed range; both ends, 0x780 and 0x7b0, are included.
            if (v >= 0x780 && v <= 0x7b0
                )
                return script.id_scr_THAANA;

            // 0x904 sits between 0x903 and 0x905, and 0x964 and 0x965 sit between 0x963 and 0x966.
            // All three reach id_scr_COMMON.
            if (v == 0x901 
                || v == 0x902 
                || v == 0x903
                || v >= 0x905 
                && v <= 0x939 
                || v >= 0x93c 
                && v <= 0x94d 
                || v >= 0x950 
                && v <= 0x954 
                || v >= 0x958 
                && v <= 0x963 
                || v >= 0x966 && v <= 0x96f
                )
                return script.id_scr_DEVANAGARI;
            // Only 0x981 is taken below 0x985, so 0x982–0x984 are not Bengali and end as
            // id_scr_COMMON. The last two ranges touch, giving one run 0x9e6–0x9f1.
            if (v == 0x981 
                || v >= 0x985 
                && v <= 0x98c 
                || v >= 0x98f 
                && v <= 0x990 
                || v >= 0x993 
                && v <= 0x9a8 
                || v >= 0x9aa 
                && v <= 0x9b0 
                || v == 0x9b2 
                || v >= 0x9b6 
                && v <= 0x9b9 
                || v == 0x9bc 
                || v >= 0x9be 
                && v <= 0x9c4 
                || v >= 0x9c7 
                && v <= 0x9c8 
                || v >= 0x9cb 
                && v <= 0x9cd 
                || v == 0x9d7 
                || v >= 0x9dc 
                && v <= 0x9dd 
                || v >= 0x9df 
                && v <= 0x9e3
                || v >= 0x9e6 && v <= 0x9ef
                || v >= 0x9f0 && v <= 0x9f1
                )
                return script.id_scr_BENGALI;
            // Several ranges share a line; each "v >= x && v <= y" pair is still its own range.
            // The last three ranges, 0xa66–0xa6f, 0xa70–0xa71 and 0xa72–0xa74, form one run
            // 0xa66–0xa74.
            if (v == 0xa02 || v >= 0xa05 && v <= 0xa0a 
                || v >= 0xa0f && v <= 0xa10 
                || v >= 0xa13 && v <= 0xa28 
                || v >= 0xa2a && v <= 0xa30 || v >= 0xa32 && v <= 0xa33 || v >= 0xa35 && v <= 0xa36 
                || v >= 0xa38 && v <= 0xa39 || v == 0xa3c 
                || v >= 0xa3e && v <= 0xa42 || v >= 0xa47 && v <= 0xa48 
                || v >= 0xa4b && v <= 0xa4d 
                || v >= 0xa59 && v <= 0xa5c
                || v == 0xa5e 
                || v >= 0xa66 && v <= 0xa6f 
                || v >= 0xa70 && v <= 0xa71 
                || v >= 0xa72 && v <= 0xa74
                )
                return script.Gurmukhi;
            // 0xa84 sits between 0xa83 and 0xa85, and 0xa8c between 0xa8b and 0xa8d, so both fall
            // through to id_scr_COMMON.
            if (v >= 0xa81 && v <= 0xa83 
                || v >= 0xa85 && v <= 0xa8b 
                || v == 0xa8d 
                || v >= 0xa8f && v <= 0xa91 
                || v >= 0xa93 && v <= 0xaa8 
                || v >= 0xaaa && v <= 0xab0 
                || v >= 0xab2 && v <= 0xab3 
                || v >= 0xab5 && v <= 0xab9 
                || v >= 0xabc && v <= 0xac5 
                || v >= 0xac7 && v <= 0xac9 
                || v >= 0xacb && v <= 0xacd 
                || v == 0xad0 
                || v == 0xae0 
                || v >= 0xae6 && v <= 0xaef
                )
                return script.id_scr_GUJARATI;
            // 0xb01 and 0xb02–0xb03 join into 0xb01–0xb03, and 0xb3c–0xb3d with 0xb3e–0xb43 form
            // 0xb3c–0xb43. 0xb34 and 0xb35 sit in the gap before 0xb36.
            if (v == 0xb01 
                || v >= 0xb02 && v <= 0xb03 
                || v >= 0xb05 && v <= 0xb0c 
                || v >= 0xb0f && v <= 0xb10 
                || v >= 0xb13 && v <= 0xb28 
                || v >= 0xb2a && v <= 0xb30 || v >= 0xb32 && v <= 0xb33 || v >= 0xb36 && v <= 0xb39 
                || v >= 0xb3c && v <= 0xb3d 
                || v >= 0xb3e && v <= 0xb43 
                || v >= 0xb47 && v <= 0xb48 
                || v >= 0xb4b && v <= 0xb4d
                || v == 0xb56 
                || v == 0xb57 
                || v >= 0xb5c && v <= 0xb5d 
                || v >= 0xb5f && v <= 0xb61 
                || v >= 0xb66 && v <= 0xb6f
                )
                return script.Oriya;
            // 0xbe6 is not taken because the digit range starts at 0xbe7. Its neighbour
            // 0xbf0–0xbf2 joins it into 0xbe7–0xbf2.
            if (v >= 0xb82 && v <= 0xb83 
                || v >= 0xb85 && v <= 0xb8a 
                || v >= 0xb8e && v <= 0xb90 
                || v >= 0xb92 && v <= 0xb95 
                || v >= 0xb99 && v <= 0xb9a 
                || v == 0xb9c 
                || v >= 0xb9e && v <= 0xb9f 
                || v >= 0xba3 && v <= 0xba4 
                || v >= 0xba8 && v <= 0xbaa
                || v >= 0xbae && v <= 0xbb5 
                || v >= 0xbb7 
                && v <= 0xbb9 
                || v >= 0xbbe && v <= 0xbc2 
                || v >= 0xbc6 && v <= 0xbc8
                || v >= 0xbca && v <= 0xbcd 
                || v == 0xbd7 
                || v >= 0xbe7 && v <= 0xbef
                || v >= 0xbf0 && v <= 0xbf2
                )
                return script.id_scr_TAMIL;
            // 0xc34 falls between 0xc33 and 0xc35, and 0xc0d between 0xc0c and 0xc0e, so both
            // reach id_scr_COMMON.
            if (v >= 0xc01 && v <= 0xc03 
                || v >= 0xc05 
                && v <= 0xc0c 
                || v >= 0xc0e && v <= 0xc10 
                || v >= 0xc12 && v <= 0xc28
                || v >= 0xc2a && v <= 0xc33 || v >= 0xc35 && v <= 0xc39 
                || v >= 0xc3e && v <= 0xc44 
                || v >= 0xc46 && v <= 0xc48 
                || v >= 0xc4a && v <= 0xc4d
                || v >= 0xc55 
                && v <= 0xc56 
                || v >= 0xc60 
                && v <= 0xc61 
                || v >= 0xc66 && v <= 0xc6f
                )
                return script.id_scr_TELUGU;
            // The blank line inside the condition is only whitespace; the || that follows it
            // continues the same test. 0xcb4 falls between 0xcb3 and 0xcb5.
            if (v >= 0xc82 && v <= 0xc83 
                || v >= 0xc85 
                && v <= 0xc8c 
                || v >= 0xc8e && v <= 0xc90 
                || v >= 0xc92 
                && v <= 0xca8 
                || v >= 0xcaa && v <= 0xcb3 
                || v >= 0xcb5 && v <= 0xcb9 
                || v >= 0xcbe && v <= 0xcc4 
                || v >= 0xcc6 && v <= 0xcc8 
                || v >= 0xcca && v <= 0xccd 
                || v >= 0xcd5 && v <= 0xcd6

                || v == 0xcde 
                || v >= 0xce0 && v <= 0xce1 
                || v >= 0xce6 && v <= 0xcef
                )
                return script.id_scr_KANNADA;

            // 0xd29 falls between 0xd28 and 0xd2a, and 0xd04 between 0xd03 and 0xd05; both end as
            // id_scr_COMMON.
            if (v >= 0xd02 && v <= 0xd03 
                || v >= 0xd05 && v <= 0xd0c 
                || v >= 0xd0e && v <= 0xd10 
                || v >= 0xd12 && v <= 0xd28 
                || v >= 0xd2a && v <= 0xd39
                || v >= 0xd3e 
                && v <= 0xd43 
                || v >= 0xd46 
                && v <= 0xd48 
                || v >= 0xd4a && v <= 0xd4d
                || v == 0xd57 
                || v >= 0xd60 && v <= 0xd61 
                || v >= 0xd66 && v <= 0xd6f
                )
                return script.id_scr_MALAYALAM;
            
            // One line holds the end of one range and the start of the next, but precedence still
            // reads it as 0xd9a–0xdb1 followed by 0xdb3–0xdbb. 0xdb2 falls in the gap.
            if (v >= 0xd82 && v <= 0xd83 
                || v >= 0xd85 && v <= 0xd96 
                || v >= 0xd9a 
                && v <= 0xdb1 || v >= 0xdb3 
                && v <= 0xdbb 
                || v == 0xdbd 
                || v >= 0xdc0 
                && v <= 0xdc6 
                || v == 0xdca 
                || v >= 0xdcf 
                && v <= 0xdd4 
                || v == 0xdd6 
                || v >= 0xdd8 
                && v <= 0xddf 
                || v >= 0xdf2 && v <= 0xdf3
                )
                return script.id_scr_SINHALA;

            // The pieces join into 0xe01–0xe3a and 0xe40–0xe4e, plus 0xe50–0xe59. So 0xe3b–0xe3f
            // and 0xe4f fall through to id_scr_COMMON.
            if (v >= 0xe01 && v <= 0xe30 
                || v == 0xe31 
                || v >= 0xe32 
                && v <= 0xe33 
                || v >= 0xe34 
                && v <= 0xe3a 
                || v >= 0xe40 
                && v <= 0xe45 || v == 0xe46 
                || v >= 0xe47 
                && v <= 0xe4e 
                || v >= 0xe50 && v <= 0xe59
                )
                return script.id_scr_THAI;

            // The values are scattered: 0xe83, 0xe85, 0xe86 and 0xe89 are skipped between the
            // listed ones. A value such as 0xe85 therefore reaches id_scr_COMMON, not Lao.
            if (v >= 0xe81 
                && v <= 0xe82 
                || v == 0xe84 
                || v == 0xe87 
                || v == 0xe88 
                || v == 0xe8a 
                || v == 0xe8d 
                || v >= 0xe94 
                && v <= 0xe97 || v >= 0xe99 
                && v <= 0xe9f 
                || v >= 0xea1 && v <= 0xea3 
                || v == 0xea5 
                || v == 0xea7 
                || v == 0xeaa 
                || v == 0xeab 
                || v >= 0xead && v <= 0xeb3 
                || v == 0xeb4 
                || v >= 0xeb5 && v <= 0xeb9 
                || v >= 0xebb && v <= 0xebd 
                || v >= 0xec0 && v <= 0xec4 
                || v == 0xec6 
                || v >= 0xec8 && v <= 0xecd 
                || v >= 0xed0 && v <= 0xed9
                || v >= 0xedc && v <= 0xedd
                )
                return script.Lao;
            
            // 0xf20–0xf29 and 0xf2a–0xf33 form one run 0xf20–0xf33. Only the odd values 0xf35,
            // 0xf37 and 0xf39 are taken between 0xf34 and 0xf3a.
            if (v == 0xf00 
                || v >= 0xf18 && v <= 0xf19 
                || v >= 0xf20 
                && v <= 0xf29 || v >= 0xf2a 
                && v <= 0xf33 || v == 0xf35 
                || v == 0xf37 
                || v == 0xf39 
                || v >= 0xf40 
                && v <= 0xf47 
                || v >= 0xf49 
                && v <= 0xf6a 
                || v >= 0xf71 
                && v <= 0xf84 
                || v >= 0xf86 
                && v <= 0xf8b 
                || v >= 0xf90 
                && v <= 0xf97 
                || v >= 0xf99 
                && v <= 0xfbc 
                || v == 0xfc6
                )
                return script.id_scr_TIBETAN;

            // 0x1022 falls between 0x1021 and 0x1023, and 0x1028 between 0x1027 and 0x1029, so
            // both reach id_scr_COMMON.
            if (v >= 0x1000 
                && v <= 0x1021 || v >= 0x1023 
                && v <= 0x1027 
                || v >= 0x1029 
                && v <= 0x102a 
                || v == 0x102c 
                || v >= 0x102d 
                && v <= 0x1032 || v == 0x1036 
                || v == 0x1037 
                || v >= 0x1038 
                && v <= 0x1039 
                || v >= 0x1040 && v <= 0x1049 
                || v >= 0x1050 
                && v <= 0x1059
                )
                return script.id_scr_MYANMAR;

            // The higher range is written first. Swapping the operands of || does not change the
            // result, so 0x10a0–0x10c5 and 0x10d0–0x10f6 are both accepted.
            if (v >= 0x10d0 
                && v <= 0x10f6 
                || v >= 0x10a0 
                && v <= 0x10c5
                )
                return script.id_scr_GEORGIAN;

            // Covers three separate areas: 0x1100–0x11f9 with gaps, 0x3131–0x318e, and
            // 0xac00–0xd7a3, then pieces from 0xffa0 upward. 0x115a–0x115e and 0x11a3–0x11a7 are
            // left out.
            if (v >= 0x1100 
                && v <= 0x1159 || v >= 0x115f 
                && v <= 0x11a2 
                || v >= 0x11a8 
                && v <= 0x11f9 
                || v >= 0x3131 
                && v <= 0x318e 
                || v >= 0xac00 
                && v <= 0xd7a3 
                || v >= 0xffa0 && v <= 0xffbe 
                || v >= 0xffc2 
                && v <= 0xffc7 
                || v >= 0xffca 
                && v <= 0xffcf 
                || v >= 0xffd2 
                && v <= 0xffd7 || v >= 0xffda 
                && v <= 0xffdc
                )
                return script.id_scr_HANGUL;

            // A long run of short ranges with single-value gaps. For example, 0x1207 falls between
            // 0x1206 and 0x1208, and 0x1249 between 0x1248 and 0x124a; both end as id_scr_COMMON.
            if (v >= 0x1200 
                && v <= 0x1206 || v >= 0x1208 
                && v <= 0x1246 || v == 0x1248 
                || v >= 0x124a 
                && v <= 0x124d 
                || v >= 0x1250 
                && v <= 0x1256 || v == 0x1258 
                || v >= 0x125a 
                && v <= 0x125d 
                || v >= 0x1260 
                && v <= 0x1286 || v == 0x1288 
                || v >= 0x128a 
                && v <= 0x128d 
                || v >= 0x1290 
                && v <= 0x12ae 
                || v == 0x12b0 
                || v >= 0x12b2 
                && v <= 0x12b5 
                || v >= 0x12b8 
                && v <= 0x12be 
                || v == 0x12c0 
                || v >= 0x12c2 
                && v <= 0x12c5 
                || v >= 0x12c8 
                && v <= 0x12ce 
                || v >= 0x12d0 
                && v <= 0x12d6 
                || v >= 0x12d8 
                && v <= 0x12ee 
                || v >= 0x12f0 
                && v <= 0x130e 
                || v == 0x1310 
                || v >= 0x1312 
                && v <= 0x1315 
                || v >= 0x1318 
                && v <= 0x131e 
                || v >= 0x1320 && v <= 0x1346 
                || v >= 0x1348 
                && v <= 0x135a 
                || v >= 0x1369 
                && v <= 0x137c
                )
                return script.id_scr_ETHIOPIC;

            // One closed range, 0x13a0 to 0x13f4 inclusive.
            if (v >= 0x13a0 
                && v <= 0x13f4
                )
                return script.id_scr_CHEROKEE;

            // 0x166d and 0x166e lie between the two ranges and fall through to id_scr_COMMON.
            if (v >= 0x1401 && v <= 0x166c 
                || v >= 0x166f 
                && v <= 0x1676
                )
                return script.id_scr_CANADIAN_ABORIGINAL;

            // One closed range; 0x1680 just below it matches no block and returns id_scr_COMMON.
            if (v >= 0x1681 
                && v <= 0x169a
                )
                return script.id_scr_OGHAM;
            // 0x16eb–0x16ed lie between the two ranges and end as id_scr_COMMON.
            if (v >= 0x16a0 && v <= 0x16ea 
                || v >= 0x16ee 
                && v <= 0x16f0
                )
                return script.id_scr_RUNIC;

            // The parentheses around the last range change nothing, since && already binds
            // tighter. The pieces join into 0x1780–0x17d3 plus 0x17e0–0x17e9.
            if (v >= 0x1780 
                && v <= 0x17b3 || v >= 0x17b4 
                && v <= 0x17b6 
                || v == 0x17b7 
                || v >= 0x17b8 
                && v <= 0x17bd 
                || v >= 0x17be 
                && v <= 0x17c5 
                || v >= 0x17c6 
                && v <= 0x17c9 
                || v >= 0x17ca 
                && v <= 0x17d3 
                || (v >= 0x17e0 
                && v <= 0x17e9)
                )
                return script.id_scr_KHMER;

            // 0x181a–0x181f and 0x1878–0x187f fall between the ranges and reach id_scr_COMMON.
            if (v >= 0x1810 
                && v <= 0x1819 || v >= 0x1820 
                && v <= 0x1877 
                || v >= 0x1880 
                && v <= 0x18a9
                )
                return script.id_scr_MONGOLIAN;

            // 0x3095–0x309c are not taken. Of those, 0x3099 and 0x309a are matched later by the
            // inherited test; the rest become id_scr_COMMON.
            if (v >= 0x3041 
                && v <= 0x3094 || v >= 0x309d 
                && v <= 0x309e
                )
                return script.id_scr_HIRAGANA;

            // 0x30fb and 0x30fc sit between the ranges, and 0xff70 between 0xff6f and 0xff71; all
            // three fall through to id_scr_COMMON.
            if (v >= 0x30a1 
                && v <= 0x30fa 
                || v >= 0x30fd 
                && v <= 0x30fe 
                || v >= 0xff66 
                && v <= 0xff6f 
                || v >= 0xff71 
                && v <= 0xff9d
                )
                return script.id_scr_KATAKANA;

            // Two ranges, 0x3105–0x312c and 0x31a0–0x31b7. Values between them, such as 0x3131,
            // were already claimed by the Hangul test above.
            if (v >= 0x3105 
                && v <= 0x312c || v >= 0x31a0 
                && v <= 0x31b7)
                return script.id_scr_BOPOMOFO;
            // This test sits after Hiragana, Katakana and Bopomofo, and its ranges do not include
            // their values. The ranges from 0x20000 and 0x2f800 can only match when get_scr is
            // handed an int above 0xFFFF.
            if (v >= 0x2e80 && v <= 0x2e99 
                || v >= 0x2e9b 
                && v <= 0x2ef3 
                || v >= 0x2f00 
                && v <= 0x2fd5 
                || v == 0x3005 
                || v == 0x3007 
                || v >= 0x3021 
                && v <= 0x3029 
                || v >= 0x3038 
                && v <= 0x303a 
                || v >= 0x3400 
                && v <= 0x4db5 || v >= 0x4e00 
                && v <= 0x9fa5
                || v >= 0xf900 
                && v <= 0xfa2d
                || v >= 0x20000 
                && v <= 0x2a6d6
                || v >= 0x2f800 
                && v <= 0x2fa1d)
                return script.Han;

            // 0xa48d–0xa48f, 0xa4a2–0xa4a3, 0xa4b4, 0xa4c1 and 0xa4c5 fall in gaps here and reach
            // id_scr_COMMON.
            if (v >= 0xa000 
                && v <= 0xa48c || v >= 0xa490 
                && v <= 0xa4a1 || v >= 0xa4a4 
                && v <= 0xa4b3 || v >= 0xa4b5 
                && v <= 0xa4c0 
                || v >= 0xa4c2 
                && v <= 0xa4c4 
                || v == 0xa4c6
            )
                return script.Yi;

            // Every value here is above 0xFFFF, so only a caller passing such an int can get this
            // result.
            if (v >= 0x10300 && v <= 0x1031e)
                return script.id_scr_OLD_ITALIC;
            
            // Also entirely above 0xFFFF, like the test before it.
            if (v >= 0x10330 
                && v <= 0x1034a
                )
                return script.id_scr_GOTHIC;
            
            // Two ranges above 0xFFFF; 0x10426 and 0x10427 between them return id_scr_COMMON.
            if (v >= 0x10400 
                && v <= 0x10425 
                || v >= 0x10428 
                && v <= 0x1044d)
                return script.id_scr_DESERET;

            // Checked after every named script, so it only collects marks that no earlier block
            // claimed. For example, 0xfb1e, 0x64b and 0x488 were each skipped by the Hebrew,
            // Arabic and Cyrillic tests and are caught here. The 0x1d167-and-up ranges lie above
            // 0xFFFF.
            if (v >= 0x300 
                && v <= 0x34e 
                || v >= 0x360 
                && v <= 0x362 
                || v >= 0x488 
                && v <= 0x489 
                || v >= 0x591 
                && v <= 0x5a1 
                || v >= 0x5a3 
                && v <= 0x5b9 
                || v >= 0x5bb 
                && v <= 0x5bd 
                || v == 0x5bf 
                || v >= 0x5c1 
                && v <= 0x5c2 
                || v == 0x5c4 
                || v >= 0x64b 
                && v <= 0x655 
                || v == 0x670 
                || v >= 0x6d6 
                && v <= 0x6dc 
                || v == 0x6dd 
                || v == 0x6de 
                || v >= 0x6df 
                && v <= 0x6e4 
                || v >= 0x6e7 
                && v <= 0x6e8 
                || v >= 0x6ea 
                && v <= 0x6ed 
                || v >= 0x20d0 
                && v <= 0x20dc 
                || v >= 0x20dd 
                && v <= 0x20e0 
                || v == 0x20e1 
                || v >= 0x20e2 
                && v <= 0x20e3 
                || v >= 0x302a 
                && v <= 0x302f 
                || v >= 0x3099 
                && v <= 0x309a 
                || v == 0xfb1e 
                || v >= 0xfe20 
                && v <= 0xfe23 
                || v >= 0x1d167 
                && v <= 0x1d169 
                || v >= 0x1d17b 
                && v <= 0x1d182 
                || v >= 0x1d185 
                && v <= 0x1d18b 
                || v >= 0x1d1aa 
                && v <= 0x1d1ad
                )
                return script.id_scr_INHERITED;

            // Reached by any value no block accepted, which covers digits, spaces, punctuation and
            // the gaps noted above. For example, 0x35 and 0x20 both end here.
            return script.id_scr_COMMON;
        }
    }
}
