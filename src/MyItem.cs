public class MyItem {
	public string Key { get; set; } // プロパティ
	public int Value { get; set; }  // プロパティ
}
