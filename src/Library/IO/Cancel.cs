namespace Library.IO
{
    /// <summary>
    /// 列挙などの処理の中止を外部から指示する。Request を true にすると中止する。
    /// </summary>
    public class Cancel
    {
        public bool Request { get; set; }
    }
}
