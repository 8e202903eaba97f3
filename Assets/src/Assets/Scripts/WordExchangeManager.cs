/*
 * Converts romaji to hiragana using a table built once, when the class is first used.
 * Exchange_EnglishToHiragana lowercases the input and, at each position, takes the longest table
 * key of up to four letters. If no key matches, it applies the n rule and the doubled-consonant
 * rule; otherwise it copies the character unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

// ローマ字をひらがなに変換する(ARキーボード用)
public static class WordExchangeManager
{
    private const string VOWELS = "aiueo";
    private static readonly Dictionary<string, string> table = CreateTable();

    static Dictionary<string, string> CreateTable()
    {
        var t = new Dictionary<string, string>();
        // 「子音+かな」を、tail が "" なら段ごとの1文字、tail があれば かな+小書き、null ならそのまま登録
        void add(string entries, string tail)
        {
            foreach (var e in entries.Split(' '))
            {
                // c is the leading ASCII part of an entry and kana is the rest. An entry with no
                // kana, such as "xy", gets an empty kana, so xya maps to just ゃ.
                string c = new string(e.TakeWhile(ch => ch < 128).ToArray()), kana = e.Substring(c.Length);
                if (tail == null) t[c] = kana;
                else for (int v = 0; v < 5; v++) t[c + VOWELS[v]] = tail == "" ? kana[v].ToString() : kana + tail[v];
            }
        }
        // With tail "", each vowel takes the kana at its position: "kかきくけこ" registers ka→か through
        // ko→こ. The bare vowel entry has an empty c, giving a→あ.
        add("あいうえお kかきくけこ gがぎぐげご sさしすせそ zざじずぜぞ tたちつてと dだぢづでど nなにぬねの hはひふへほ bばびぶべぼ pぱぴぷぺぽ mまみむめも yやいゆえよ rらりるれろ xぁぃぅぇぉ lぁぃぅぇぉ cかしくせこ", "");
        // With this tail, "kyき" gives kya→きゃ and kyi→きぃ.
        add("kyき gyぎ syし zyじ tyち dyぢ nyに hyひ byび pyぴ myみ ryり shし chち tchっち jじ jyじ cyち thて dhで xy ly", "ゃぃゅぇょ");
        add("fふ tsつ vゔ wう", "ぁぃぅぇぉ");
        // A null tail registers whole keys and overwrites earlier ones: shi→し replaces the shi→しぃ
        // made just above.
        add("shiし chiち tchiっち jiじ fuふ tsuつ vuゔ wuう waわ woを xtuっ ltuっ -ー .。 ,、", null);
        return t;
    }

    public static string Exchange_EnglishToHiragana(string text)
    {
        string s = text.ToLower();
        char at(int i) => i < s.Length ? s[i] : '\0';
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length;)
        {
            // Four letters cover the longest keys, such as "tchi", and the length is capped at the
            // end of the string.
            int len = System.Math.Min(4, s.Length - i);
            while (len > 0 && !table.ContainsKey(s.Substring(i, len))) len--;
            if (len > 0) { sb.Append(table[s.Substring(i, len)]); i += len; }
            else if (s[i] == 'n') { sb.Append('ん'); i += at(i + 1) == 'n' && (VOWELS + "y").IndexOf(at(i + 2)) < 0 ? 2 : 1; }  // 「n」「nn」→ん
            else if (char.IsLetter(s[i]) && at(i + 1) == s[i]) { sb.Append('っ'); i++; }                                         // 子音の連続→っ
            else sb.Append(s[i++]);
        }
        return sb.ToString();
    }
}
