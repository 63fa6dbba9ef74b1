namespace PalroSelector
{
//==============================
/// <summary>前回選択したPALROを覚えておく項目（リストのサブアイテム番号）</summary>
//==============================
public enum LastSelectType
{
	//名前
	PalroName = 0,
	//ホスト名
	HostName = 1,
	//IPアドレス
	IpAddress = 2,
	//機体番号
	SerialNo = 3
}
}
