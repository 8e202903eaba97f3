// タイトル画面で選んだカード枚数(cre_x/cre_y の番号)
public static class TitleManager
{
    /// <summary>
    /// This is an index into the card counts, so 4 means 6 cards.
    /// </summary>
    public static int createnumber;        // ローカル: 0～5 (1,2,3,4,6,8枚)
    /// <summary>
    /// XMLManager turns index 0 or 1 into local numbers 3 or 5.
    /// </summary>
    public static int createnumber_online; // オンライン: 0～1 (4,8枚)
}
