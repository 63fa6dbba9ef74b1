/*
 * Finds robots on the local network over UDP broadcast and then runs a request-and-reply exchange
 * with the chosen one, reporting every step on a SelectorForm dialog. ShowSelector starts
 * SearchPalroTask on a background thread. That thread broadcasts "REQ HOSTNAME" through each
 * usable interface and passes every new "ACK HOSTNAME" reply to the form, while ShowSelector
 * blocks in ShowDialog. When the dialog closes, the chosen entry is copied into palroInfo for the
 * Get* accessors. CheckAuth, RequestAuth, CancelAuth, LaunchPalroApplication and the ready-wait
 * thread each send from a caller-given local endpoint and open their own receiver on selectorPort,
 * so a receiver still bound there makes the next one fail to bind.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
namespace PalroSelector
{
#region 　構造宣言

//==============================
/// <summary>パロ情報保持構造体</summary>
//============================== 
public struct PalroEntry
{
	//ロボ名
	public string strPalroName;
	//ホスト名
	public string strHostname;
	//IPアドレス
	public string strIP;
	//機体番号
	public string strSerialNo;
	//選択ネットワークIPEndPoint
	public IPEndPoint selectedEP;
	//**************************************
	//初期化
	//************************************** 
	public void Clear()
	{
		// Only the four text fields are reset to empty; selectedEP keeps whatever endpoint it
		// held.
		this.strPalroName = "";
		this.strHostname	= "";
		this.strIP		= "";
		this.strSerialNo	= "";
	}
}

//==============================
/// <summary>ダイアログボックス用リストビューアイテム</summary>
//============================== 
class SelectorListViewItem : ListViewItem
{
	public IPEndPoint hostIP;
    //**************************************
    //コンストラクタ
    //**************************************
    public SelectorListViewItem() : base()
    {
	}
}

#endregion

//==============================
/// <summary>パロ選択クラス</summary>
//============================== 
public class PalroSelector
{
	/// <summary>
	/// Local endpoint the dialog reports when it closes, captured next to the selected value in
	/// both ShowSelector overloads.
	/// </summary>
	private IPEndPoint usedNetEP;

	/// <summary>
	/// Receive timeout in milliseconds for the search. Once 3 s pass with no datagram, Receive
	/// throws and the search of the current local address ends.
	/// </summary>
	private int broadcastTimeout = 3000;
	/// <summary>
	/// Destination port of every request sent to a robot, and also the local port the broadcast
	/// socket binds on each address.
	/// </summary>
	public  int palroPort	 = 50070;
	/// <summary>
	/// Every reply is read on this local port, and each UdpClient in this class binds it.
	/// </summary>
	private int selectorPort = 50071;

	/// <summary>
	/// Limited broadcast address; it is sent once through each local address in turn, so every
	/// interface gets its own broadcast.
	/// </summary>
	private string broadcastAddr = "255.255.255.255";
	private string broadcastMsg  = "REQ HOSTNAME";
	private string checkauthMsg  = "REQ CHECKAUTH";
	/// <summary>
	/// The trailing space is needed because RequestAuth appends the code directly, so code "1234"
	/// gives the datagram "REQ REQUESTAUTH 1234".
	/// </summary>
	private string authMsg		 = "REQ REQUESTAUTH ";
	private string cancelauthMsg = "REQ CANCELAUTH";
	
	/// <summary>
	/// Each notice group is three lines handed together to mainForm.SetDescription. The fields are
	/// public, so a caller can replace the texts before a search.
	/// </summary>
	public string notice_find_01 = "接続するPALROを選んでください。";
	public string notice_find_02 = "";
	public string notice_find_03 = "";

	public string notice_tout_01 = "PALROが見つかりませんでした。";
	public string notice_tout_02 = "ネットワークの状態を確認してください。";
	public string notice_tout_03 = "";

	public string notice_busy_01 = "PALROが忙しいようなので実行できません。";
	public string notice_busy_02 = "しばらくしてからもう一度実行してください。";
	public string notice_busy_03 = "";

	public string notice_lost_01 = "PALROが見つからないため実行できません。";
	public string notice_lost_02 = "ネットワークの状態を確認し、";
	public string notice_lost_03 = "もう一度実行してください。";

	public string notice_olds_01 = "PALROに接続できません。";
	public string notice_olds_02 = "新しいバージョンにアップデートしてください。";
	public string notice_olds_03 = "";

	public string notice_addr_use_01 = "Fwappr、または他のPALROガジェットで、";
	public string notice_addr_use_02 = "PALROを探しています。";
	public string notice_addr_use_03 = "しばらくしてからもう一度実行してください。";

	public string notice_err_ping_01 = "PALROが見つかりません。";
	public string notice_err_ping_02 = "PALROのIPアドレスを確認してください。";
	public string notice_err_ping_03 = "";

	//ネットワーク・インターフェース名のフィルター
	private string niDescript = "virtual";

	/// <summary>
	/// Search thread. SearchCancel and SearchStop use it without a null check, so SearchPalro must
	/// have run before either is called.
	/// </summary>
	private Thread  palroSearch;
	/// <summary>
	/// Thread waiting for the ready message. The finalizer waits up to 5 s for it to finish.
	/// </summary>
	private Thread  launchResultRecv;
	/// <summary>
	/// Label of the extra row that SearchPalroTask appends after every search that was not
	/// cancelled; that row has an empty serial, hostname and IP.
	/// </summary>
	private static string OTHER_PALRO = "その他...";
	private SelectorForm mainForm;
	private Bitmap		listIcon = null;
	private Bitmap		lastIcon = null;

	/// <summary>
	/// palroList keeps each robot found in the current search, one per serial number.
	/// palroListAddOnly is a staging list: a new entry is added, handed to AddPalroList and then
	/// removed, so the form receives only the new row.
	/// </summary>
	public  ArrayList 	palroList;
	public  ArrayList	palroListAddOnly;
	
	/// <summary>
	/// Port on the robot to which SendLaunchResult sends its acknowledgement. It stays 0 until
	/// SetApplicationPort is called.
	/// </summary>
	private int	appPort = 0;

	/// <summary>
	/// Raw datagram text sent to launch the robot application. An empty string makes
	/// LaunchPalroApplication skip the network and report success.
	/// </summary>
	private string	launcherCmd;
	private string	readyMsg = null;

	//パロ情報保存用構造体
	private string		palroSerial = null;//前回接続した機体の機体番号
	/// <summary>
	/// Copied from the form after each dialog closes. SearchPalroTask also writes the extra row's
	/// values into it, but that write is overwritten when ShowSelector returns.
	/// </summary>
	private PalroEntry	palroInfo;
	/// <summary>
	/// Nothing in this class assigns it, so the GetFast* methods return its fields as they
	/// currently stand (null for a default struct).
	/// </summary>
	public  PalroEntry	palroFastInfo;
	/// <summary>
	/// Set only by the four-argument ShowSelector. The three-argument overload does not reset
	/// bIsPreset, so preset handling stays on for every later search.
	/// </summary>
	public	string		serialNoPreset = null;
	public	bool		bIsPreset = false;

	/// <summary>
	/// Written on the caller's thread and polled by the search thread between receives. A cancel
	/// therefore takes effect only after the current Receive returns or times out.
	/// </summary>
	private bool		loopCancel = false;
	/// <summary>
	/// Set only by the finalizer. Until then, SendLaunchResult keeps looping until one of its
	/// receives throws.
	/// </summary>
	private bool		selectorEnd = false;
	/// <summary>
	/// Cleared at the start of every LoopInterface call. It is set when the process holding
	/// selectorPort is not this one, and it blocks the second search pass.
	/// </summary>
	public  bool		m_bAddressAlreadyInUse=false;
	/// <summary>
	/// When true and the serial matches palroSerial, the four request methods return 1 without
	/// opening any socket.
	/// </summary>
	private bool		noLauncher = false;

	//●20190201
	public delegate void CallbackMethod();

	/******************************************************
	 * 関数名：PalroSelector
	 * 機　能：PalroSelectorを生成する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public
	PalroSelector()
	{
		// One form is created per selector and reused by every ShowSelector call, so state set on
		// it (title, icons, default robot) carries over.
		mainForm = new SelectorForm();
		this.indifunc = null;
		this.palroList	= new ArrayList();
		this.palroListAddOnly	= new ArrayList();
	}
	/// <summary>
	/// Signals SendLaunchResult's loop to stop, then waits at most 5 s for the ready-wait thread
	/// before finalization continues.
	/// </summary>
	~PalroSelector()
	{
		this.selectorEnd = true;
		if( launchResultRecv != null )
		{
			launchResultRecv.Join(5000);
		}
	}

	//●20190201
	public CallbackMethod indifunc = null;

	/******************************************************
	 * 関数名：SetCallback
	 * 機　能：リアクションビット制御用のコールバック関数を登録する
	 * 注　意：
	 * 引き数：
	 * 　func
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public void SetCallback(CallbackMethod func)
	{
		// The callback runs on each success path of the launch, before the ready message is shown,
		// and on the ready-wait thread when the ready message arrives.
		indifunc = func;
	}


	/******************************************************
	 * 関数名：ShowSelector
	 * 機　能：パロ検索ページを表示する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public string ShowSelector(Form appForm, string appLauncherCmd)
	{
		// Delegates with noLauncher false. The preset fields are not touched, so a preset left by
		// an earlier call still applies.
		return ShowSelector(appForm, appLauncherCmd, false);
	}

	/// <summary>
	/// Preset mode: the search runs as usual, and once it finishes SearchPalroTask checks for
	/// serialNo and shows the "not found" notice if no reply carried it.
	/// </summary>
	public string ShowSelector(Form appForm, string appLauncherCmd, bool noLauncher, string serialNo)
	{
		this.serialNoPreset = serialNo;
		this.bIsPreset = true;
		
		string palroRet = "";
		
		this.noLauncher = noLauncher;
		// bIsPreset was set just above, so this overload always switches the form to the
		// direct-launch style.
		if( this.bIsPreset == true )
		{
			mainForm.SetFromStyleDirectLaunch();
		}
		// The search thread starts before ShowDialog, so replies may reach the form before and
		// while it is shown.
		SearchPalro();
		mainForm.SetParent(this);

		// Unlike the other overload, the preset dialog opens with readyMsg and icon 2 rather than
		// the searching text and icon 0.
		mainForm.SetDescription(readyMsg, "", "", null);
		mainForm.SetIcon(2);

		// Falls back to the embedded resource icon when SetListIcon was never called.
		if(listIcon == null)
			mainForm.SetListIcon(Properties.Resources.palroIcon);
		else
			mainForm.SetListIcon(listIcon);
			
		launcherCmd  = appLauncherCmd;
		// Blocks until the form closes. The search results, and any request calls made during that
		// time, all arrive while the dialog is modal.
		mainForm.ShowDialog(appForm);

		palroRet = mainForm.GetSelectedPalro();
		usedNetEP = mainForm.GetEndPoint();
		
		// Replaces palroInfo wholesale, including the extra-row values the search thread may have
		// written.
		this.palroInfo = mainForm.GetPalroInfo();
		
		// A null selection is turned into an empty string, so callers never receive null from
		// ShowSelector.
		if(palroRet == null)
			palroRet = "";
			
		return palroRet ;
	}
	public string ShowSelector(Form appForm, string appLauncherCmd, bool noLauncher)
	{
		
		string palroRet = "";
		this.noLauncher = noLauncher;

		SearchPalro();
		mainForm.SetParent(this);
		// Same flow as the preset overload except for the opening text and icon, and no preset
		// serial check.
		mainForm.SetDescription("PALROを探しています。", "", "", null);
		mainForm.SetIcon(0);

		if(listIcon == null)
			mainForm.SetListIcon(Properties.Resources.palroIcon);
		else
			mainForm.SetListIcon(listIcon);
			
		launcherCmd  = appLauncherCmd;
		mainForm.ShowDialog(appForm);

		palroRet = mainForm.GetSelectedPalro();
		usedNetEP = mainForm.GetEndPoint();
		
		this.palroInfo = mainForm.GetPalroInfo();
		
		if(palroRet == null)
			palroRet = "";
			
		return palroRet ;
	}
	
	/******************************************************
	 * 関数名：GetSerialNumber
	 * 機　能：選択されたPALROの機体番号を取得する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　機体番号
	 ******************************************************/
	public string GetSerialNum()
	{
		// Before the first ShowSelector has returned, palroInfo is a default struct, so this and
		// the other Get* accessors return null rather than an empty string.
		return palroInfo.strSerialNo;
	}
	
	/******************************************************
	 * 関数名：GetHostname
	 * 機　能：選択されたPALROのホスト名を取得する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　ホスト名
	 ******************************************************/
	public string GetHostName()
	{
		return palroInfo.strHostname;
	}

	/******************************************************
	 * 関数名：GetPalroName
	 * 機　能：選択されたPALROの機体名を取得する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　機体名
	 ******************************************************/
	public string GetPalroName()
	{
		return palroInfo.strPalroName;
	}

	/******************************************************
	 * 関数名：GetIpAddress
	 * 機　能：選択されたPALROのIPアドレスを取得する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　IPアドレス
	 ******************************************************/
	public string GetIpAddress()
	{
		return palroInfo.strIP;
	}
	
	
	//●20190201
	//スピード重視のため取得方法を分ける
	/******************************************************
	 * 関数名：GetFastSerialNum 他
	 * 機　能：palroFastInfoに保持したPALROの情報を取得する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　各情報
	 ******************************************************/
	public string GetFastSerialNum()
	{
		// These read palroFastInfo, which ShowSelector never updates; they reflect only what was
		// assigned to that public field.
		return palroFastInfo.strSerialNo;
	}
	public string GetFastHostName()
	{
		return palroFastInfo.strHostname;
	}
	public string GetFastPalroName()
	{
		return palroFastInfo.strPalroName;
	}
	public string GetFastIpAddress()
	{
		return palroFastInfo.strIP;
	}
	//end


	/******************************************************
	 * 関数名：SetListIcon
	 * 機　能：パロ検索ページのアイコンを登録する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public void SetListIcon(Bitmap icon)
	{
		// Only stored; the icon takes effect at the next ShowSelector, which passes it to the
		// form.
		listIcon = icon;
	}


	/******************************************************
	 * 関数名：SetDefaultPalro
	 * 機　能：パロ検索ページにデフォルトPALROを登録する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public void SetDefaultPalro(LastSelectType type, string palroName)
	{
		// Kept here as well as in the form: the request methods compare it with the serial they
		// are given to decide the noLauncher shortcut.
		palroSerial = palroName;
		mainForm.SetDefaultPalro(type, palroName);
	}


    /******************************************************
	 * 関数名：SetLastIcon
	 * 機　能：選択ページから起動呼び出しページに引き継がれるアイコンを登録する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	
	public void SetLastIcon(Bitmap lastBitmap)
	{
		lastIcon = lastBitmap;
		// Stored for the "ready" message shown on each success path, and also handed to the form.
		mainForm.SetLastIcon(lastBitmap);
	}	


	/******************************************************
	 * 関数名：SetApplicationPort
	 * 機　能：アプリケーションポートを開く
	 * 注　意：
	 * 引き数：
	 * 　port
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public void SetApplicationPort(int port)
	{
		// Only records the port. SendLaunchResult later uses it as the destination port of its
		// acknowledgement.
		appPort = port;
	}
	
	/******************************************************
	 * 関数名：SetReadyMsg
	 * 機　能：パロ起動呼び出し完了用メッセージを表示する
	 * 注　意：
	 * 引き数：
	 * 　msg
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public void SetReadyMsg(string msg)
	{
		// Shown when the preset dialog opens and again just before the launch request is sent.
		readyMsg = msg;
	
	}
	
	/******************************************************
	 * 関数名：SetDialogTitle
	 * 機　能：パロ選択ページのタイトルを設定する。
	 * 注　意：
	 * 引き数：
	 * 　String title
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public void SetDialogTitle(string title)
	{
		mainForm.Text = title;
	}
	
	/******************************************************
	 * 関数名：ParsePalroData
	 * 機　能：受信データを解析し、PalroEntryに変換する
	 * 注　意：
	 * 引き数：
	 * 　ipdp				送信してきたパロのIPEndPoint
	 * 　data				受信データ
	 * 　bIsValidData(ref)	解析成功判定
	 * 戻り値：
	 * 　PalroEntry
	 ******************************************************/
	private PalroEntry ParsePalroData(IPEndPoint ipdp, byte[] data, 
										ref bool bIsValidData)
	{
		// Every field is assigned up front because a struct local must be fully assigned before it
		// can be returned.
		PalroEntry tempEntry;
		tempEntry.strPalroName = "";
		tempEntry.strHostname = "";
		tempEntry.strIP = "";
		tempEntry.strSerialNo = "";
		tempEntry.selectedEP = null;

		bIsValidData = false;

		// A reply must split on single spaces into exactly five tokens. "ACK HOSTNAME h1 n1 s1"
		// yields hostname h1, name n1 and serial s1. A name containing a space gives six tokens
		// and the reply is rejected. The IP comes from the sender address, not from the payload.
		string[] strArray = System.Text.Encoding.UTF8.GetString(data).Split(' ');
		if(strArray.Count() == 5)
		{
			if(strArray[0] == "ACK" && strArray[1] == "HOSTNAME")
			{
				tempEntry.strIP = ipdp.Address.ToString();
				Console.WriteLine(tempEntry.strIP);
				tempEntry.strHostname = strArray[2];
				tempEntry.strPalroName = strArray[3];
				tempEntry.strSerialNo = strArray[4];

				bIsValidData = true;
			}
		}
		return tempEntry;
	}

	/******************************************************
	 * 関数名：LoopInterface
	 * 機　能：指定したネットワークインターフェースにブロードキャストを送る
	 * 注　意：
	 * 引き数：
	 * 　NetworkInterface ni
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	private void LoopInterface(NetworkInterface ni)
	{
		// Per-interface flag, so the buttons are enabled on the first new robot found through each
		// interface.
		bool bPalroFlag = false;

		m_bAddressAlreadyInUse = false;

		IPInterfaceProperties tIPInterface = ni.GetIPProperties();

		IPAddress	targetIP  = IPAddress.Parse(broadcastAddr);
		byte[]		sendBytes = System.Text.Encoding.UTF8.GetBytes(broadcastMsg);
		IPEndPoint	sendEndPoint = new IPEndPoint(targetIP, palroPort);

		// One pass per unicast address of the interface, IPv6 ones included. On this IPv4 socket
		// an IPv6 address makes Bind fail, the inner catch logs it, and the next address is tried.
		foreach(UnicastIPAddressInformation addressInformation in tIPInterface.UnicastAddresses)
		{
			// A socket can be bound only once, so each address gets its own, closed when the pass ends.
			using Socket	sock		= new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);
			sock.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.Broadcast, 1);
			// Lets the local bind on palroPort succeed even while another socket holds that port.
			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
			IPEndPoint localEndPoint = new IPEndPoint(addressInformation.Address, palroPort);
			try
			{
				// Replies are read on selectorPort from any local address. A second socket already
				// bound there makes this constructor throw AddressAlreadyInUse, which the outer
				// catch handles.
				UdpClient recvSock = new UdpClient(selectorPort);
				recvSock.DontFragment = true;
				recvSock.Client.ReceiveTimeout = broadcastTimeout;
				try
				{
					sock.Bind(localEndPoint);
					int tryCount;
					// Ten broadcasts 100 ms apart, roughly one second, before listening. recvSock
					// is already bound, so replies arriving during this burst wait in its buffer.
					for(tryCount = 0; tryCount < 10; tryCount++)
					{
						Thread.Sleep(100);
						sock.SendTo(sendBytes, sendEndPoint);
					}
					while(loopCancel == false)
					{
						try
						{
							IPEndPoint ipDp  = null;
							byte[] recvData = recvSock.Receive(ref ipDp);
							// A zero-length datagram ends the wait for this address, just like a
							// timeout.
							if(recvData.Length == 0)break;

							bool bIsValid = false;

							PalroEntry tempEntry = ParsePalroData(ipDp, recvData, ref bIsValid);
								
							if(bIsValid == false)continue;

							// Each accepted reply is tagged with the local endpoint of the current
							// pass; callers later bind to that endpoint for requests.
							tempEntry.selectedEP = localEndPoint;

							bool bListFlag = false;
																				
							// De-duplicates by serial across every address and both passes. The
							// first reply for a serial wins, and later ones from other interfaces
							// are dropped.
							foreach(PalroEntry entry in palroList)
							{
								if(entry.strSerialNo == tempEntry.strSerialNo)
								{
									bListFlag = true;
									break;
								}
							}
			
							if(bListFlag == false)
							{
								palroList.Add(tempEntry);
								palroListAddOnly.Add(tempEntry);
								mainForm.AddPalroList(palroListAddOnly);
								palroListAddOnly.RemoveAt(0);
								// The buttons are enabled only once per interface, and not at all
								// if a cancel arrived in the meantime.
								if(loopCancel == false && bPalroFlag == false)
								{
									bPalroFlag = true;
									mainForm.EnableCancelBtn();
									mainForm.EnableOKBtn();
									mainForm.CheckPalroList();
								}
							}

						}
						catch(Exception exRecv)
						{
							// The receive timeout lands here, which is the normal way a pass ends
							// after 3 s of silence.
							Console.WriteLine(exRecv.Message);
							break;
						}

					}
				
					// After a cancel, the receiver is closed and break leaves the foreach, so no
					// further addresses of this interface are tried.
					if(loopCancel == false)
					{
						sock.Close();
					}
					else
					{
						recvSock.Close();
						break;
					}
				}
				catch(Exception exSend)
				{
					Console.WriteLine(exSend.Message);
				}
				// The receiver must be closed before the next address, whose pass opens a new one
				// on the same selectorPort.
				recvSock.Close();
			}
			catch(SocketException exSendSocket)
			{
				// Error:10048
				// TCP/IPのポートが占有されており、新しくソケットを開くことが出来ない。
				Console.WriteLine(exSendSocket.ErrorCode.ToString() + ":" + exSendSocket.Message);
				// Only when another process holds selectorPort does the search stop; a port held by
				// this process counts as free.
				if(exSendSocket.ErrorCode == (int)SocketError.AddressAlreadyInUse)
				{
					//ブロードキャスト用ポートを使用しているプロセスを調べる。
					List<Processes.ProcessPort> ProcessPortList = Processes.ProcessPortHelper.GetCurrentProccessPort(selectorPort);

					//一つもなければ使用中ではない。
					if (ProcessPortList.Count == 0)
					{
						m_bAddressAlreadyInUse = false;
					}
					else
					{
						//自プロセスのプロセスID
						System.Diagnostics.Process myproc = System.Diagnostics.Process.GetCurrentProcess();

						//Socketを使用中のプロセスが自プロセスなら未使用。
						foreach (Processes.ProcessPort port in ProcessPortList)
						{
							// Both branches break, so only the first process in the list returned
							// for selectorPort decides the flag.
							if (port.Id == myproc.Id)
							{
								m_bAddressAlreadyInUse = false;
								break;
							}
							else
							{
								//他プロセスが使用中なら使用中。
								m_bAddressAlreadyInUse = true;
								break;
							}
						}
					}

					if(m_bAddressAlreadyInUse)
					{
						// Ends only this interface. SearchPalroTask moves on to the next
						// interface, and that call clears the flag again on entry.
						return;
					}
				}
				// Any other socket error, or the port being held by this process, skips just this
				// address.
				continue;
			}
			catch(Exception exSendSocket)
			{
				Console.WriteLine(exSendSocket.Message);
				continue;
			}

			//キャンセルが押された
			if(loopCancel == true) return;
		}
	}



	/******************************************************
	 * 関数名：SearchPalro
	 * 機　能：PALROを探すスレッドを作って開始を通知する
	 * 注　意：
	 * 引き数：
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public void SearchPalro()
	{
		// A new thread is made on every call, replacing the reference that SearchCancel and
		// SearchStop act on.
		palroSearch = new Thread(new ThreadStart(SearchPalroTask));
		// A background thread, so an unfinished search does not keep the process alive.
		palroSearch.IsBackground = true;
		palroSearch.Start();
	}
	
	/****************************************************************
	 * 関数名：SearchPalroTask
	 * 機　能：端末に登録されているネットワークインターフェースを取得する
	 * 引き数：なし
	 * 戻り値：なし
	 ******************************************************/
	private void SearchPalroTask()
	{
		//端末に登録されているネットワークインターフェースを取得する
		NetworkInterface[] netAdpters = NetworkInterface.GetAllNetworkInterfaces();
		
		// Cleared on the search thread itself, so entries from an earlier search are not matched
		// against this one.
		palroList.Clear();
		palroListAddOnly.Clear();

		// Reset here so that a cancel from a previous search does not stop this one at once.
		loopCancel = false;
		
		//ネットワークインターフェースを回してブロードキャストを送る
		foreach(NetworkInterface ni in netAdpters)
		{
			// Interfaces are used only when up, not loopback or tunnel, and when the lower-cased
			// description lacks niDescript. For example, "Some Virtual Adapter" becomes "some
			// virtual adapter", contains "virtual", and is skipped.
			if(ni.OperationalStatus == OperationalStatus.Up
					&& ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
					&& ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel
					&& ni.Description.ToLower().IndexOf(niDescript) < 0)
			{
				LoopInterface(ni);
			}
			if(loopCancel == true) break;
		}

		// A second full pass runs only when nothing was found. Because each LoopInterface call
		// clears m_bAddressAlreadyInUse on entry, the value tested here is the one left by the
		// last interface searched.
		if( (!m_bAddressAlreadyInUse) && (palroList.Count==0) )
		{
			foreach(NetworkInterface ni in netAdpters)
			{
				if(ni.OperationalStatus == OperationalStatus.Up
						&& ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
						&& ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel
						&& ni.Description.ToLower().IndexOf(niDescript) < 0)
				{
					LoopInterface(ni);
				}
				if(loopCancel == true) break;
			}
		}
		// After an uncancelled search, the extra row is appended and the re-search, cancel and OK
		// buttons are enabled.
		if(loopCancel == false)
		{
			palroInfo.strPalroName = OTHER_PALRO;
			palroInfo.strSerialNo = "";
			palroInfo.strHostname = "";
			palroInfo.strIP	= "";
			palroInfo.selectedEP = null;

			// The extra row goes only through the staging list and never into palroList, so it is
			// not counted there and cannot match a preset serial. It stays in palroListAddOnly
			// until the next search clears it.
			palroListAddOnly.Add(palroInfo);
			mainForm.AddPalroList(palroListAddOnly);

			mainForm.EnableReSearchBtn();
			mainForm.EnableCancelBtn();
			mainForm.EnableOKBtn();
			mainForm.CheckPalroList();
		}
		
		// This runs even after a cancel. index stays -1 unless some entry carries the preset
		// serial, in which case it becomes whatever SearchForListView returns.
		if( this.bIsPreset == true )
		{
			int index = -1;
			foreach(PalroEntry entry in this.palroList)
			{
				if(entry.strSerialNo == serialNoPreset)
				{
					index = mainForm.SearchForListView(serialNoPreset, ref index );
					break;
				}
			}
			
			// A -1 result shows the "not found" notice and ends the direct-launch style as a
			// failure.
			if(index == -1)
			{
				mainForm.SetDescription(notice_lost_01, notice_lost_02, notice_lost_03, null);
				mainForm.SetFromStyleDirectLaunchEndFailure();
			}
		}
	}

	/******************************************************
	 * 関数名：SearchCancel
	 * 機　能：ブロードキャストを止め、検索スレッドの終了を待つ
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public void SearchCancel()
	{
		// Blocks the caller until the search thread ends. That happens only after its current send
		// burst and one receive timeout, about 4 s at most per pending pass.
		loopCancel = true;
		palroSearch.Join();
	}
	
	
	/******************************************************
	 * 関数名：SearchStop
	 * 機　能：ブロードキャストを止める
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public void SearchStop()
	{
		// Interrupt only wakes the thread out of, or makes it fail at its next, Thread.Sleep,
		// where LoopInterface's inner catch logs it. A blocked Receive still runs to its timeout.
		// Unlike SearchCancel, this call does not wait for the thread.
		palroSearch.Interrupt();
		loopCancel = true;
	}

	/******************************************************
	 * 関数名：CheckAuth
	 * 機　能：パロに認証が掛かっているかどうか確認する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　-1：通信エラー
	 * 　0：認証していない
	 * 　1：noLauncher=true
	 * 　2：認証済み
	 * 　3：忙しくて認証できない
	 ******************************************************/
	public int CheckAuth(IPEndPoint useEP, string palroIP, string serialNum)
	{

		// tryCount lives outside the loop so the check after it can tell that all three attempts
		// ended without a matching reply. Any break leaves it below 3, and an exception before the
		// loop leaves it at 0.
		int tryCount = 0;
		int ret = -1;

		if(noLauncher && palroSerial == serialNum)
		{
			return 1;
		}


		try
		{
			using UdpClient recvSock = new UdpClient(selectorPort);

			recvSock.DontFragment = true;
			// 60 s per attempt, so with no reply the timeout notice appears after about three
			// minutes.
			recvSock.Client.ReceiveTimeout = 60000;

			using Socket sendSock = new Socket(
				AddressFamily.InterNetwork,
				SocketType.Dgram,
				ProtocolType.Udp);
			
			sendSock.SetSocketOption(
				SocketOptionLevel.Socket,
				SocketOptionName.ReuseAddress, 1);
			
			byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(checkauthMsg);
			IPEndPoint sendEndPoint
			   = new IPEndPoint(IPAddress.Parse(palroIP), palroPort);

			// Binding to useEP sets the source address and port of the request. ReuseAddress lets
			// this succeed while another socket shares that port.
			sendSock.Bind(useEP);

			//３回送信する
			for(tryCount = 0; tryCount < 3; tryCount++)
			{
				try
				{

					Console.WriteLine("認証有無チェック. 送信=" + checkauthMsg);
					sendSock.SendTo(sendBytes, sendEndPoint);

					IPEndPoint pc = null;
					byte[] recvData = recvSock.Receive(ref pc);
					string st = System.Text.Encoding.UTF8.GetString(recvData);

					string[] strArray = st.Split(' ');
					// A reply of another shape uses up the attempt without a break, and the
					// request is sent again. For example, "ACK CHECKAUTH AUTHED" returns 2, "ACK
					// CHECKAUTH AUTHCANCEL" returns 3, and any other third token returns 0.
					if(strArray.Count() == 3)
					{
						if( (strArray[1] == "CHECKAUTH") && (strArray[0] == "ACK") )
						{
							if(strArray[2] == "AUTHED")
							{
								ret = 2;
								Console.WriteLine("[" + st + "]認証要求：認証済み");
							}
							else if(strArray[2] == "AUTHCANCEL")
							{
								ret = 3;
								mainForm.SetDescription(notice_busy_01, notice_busy_02, notice_busy_03, null);
								mainForm.SetFromStyleDirectLaunchEndFailure();
								Console.WriteLine("[" + st + "]起動失敗：忙しい");
							}
							else
							{
								ret = 0;
								Console.WriteLine("[" + st + "]認証要求：認証していない");
							}
							break;
						}
					}

				}
				catch(Exception exReceive)
				{
					Console.WriteLine(exReceive.Message);
				}
			}
			recvSock.Close();
		}
		catch(Exception exSocket)
		{
			Console.WriteLine(exSocket.Message);
			mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
			mainForm.SetFromStyleDirectLaunchEndFailure();
		}
		
		// Reached with 3 only when every attempt timed out or got an unrecognized reply; ret is
		// then still -1.
		if(tryCount == 3)
		{
			mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
			mainForm.SetFromStyleDirectLaunchEndFailure();
		}

		Console.WriteLine("認証有無チェック. ret=" + ret.ToString());
		return ret;
	}

	/******************************************************
	 * 関数名：RequestAuth
	 * 機　能：パロに認証コードを送って認証を要求する
	 * 注　意：
	 * 引き数：
	 * 	なし
	 * 戻り値：なし
	 * 　なし
	 ******************************************************/
	public int RequestAuth(IPEndPoint useEP, string palroIP, 
							string serialNum, string authCode)
	{
		int tryCount = 0;
		int ret = -1;

		if(noLauncher && palroSerial == serialNum)
		{
			return 1;
		}
		
		try
		{
			using UdpClient recvSock = new UdpClient(selectorPort);

			recvSock.DontFragment = true;
			recvSock.Client.ReceiveTimeout = 60000;

			using Socket sendSock = new Socket(
				AddressFamily.InterNetwork,
				SocketType.Dgram,
				ProtocolType.Udp);
			
			sendSock.SetSocketOption(
				SocketOptionLevel.Socket,
				SocketOptionName.ReuseAddress, 1);
			
			byte[] sendBytes 
				  = System.Text.Encoding.UTF8.GetBytes(authMsg + authCode);
			IPEndPoint sendEndPoint
			   = new IPEndPoint(IPAddress.Parse(palroIP), palroPort);

			sendSock.Bind(useEP);

			for(tryCount = 0; tryCount < 3; tryCount++)
			{
				try
				{

					Console.WriteLine("認証チェック. 送信=" + authMsg);
					sendSock.SendTo(sendBytes, sendEndPoint);

					IPEndPoint pc = null;
					byte[] recvData = recvSock.Receive(ref pc);
					string st = System.Text.Encoding.UTF8.GetString(recvData);

					string[] strArray = st.Split(' ');
					if(strArray.Count() == 3)
					{
						if( (strArray[1] == "REQUESTAUTH") && (strArray[0] == "ACK") )
						{
							// Here 0 means accepted and any other third token gives 2, which
							// reverses the meaning of 2 in CheckAuth.
							if(strArray[2] == "AUTHOK")
							{
								ret = 0;
								Console.WriteLine("[" + st + "]認証：OK");
							}
							else
							{
								ret = 2;
								Console.WriteLine("[" + st + "]認証：NG");
							}
							break;
						}
					}
				}
				catch(Exception exReceive)
				{
					Console.WriteLine(exReceive.Message);
				}
			}

			recvSock.Close();
		}
		catch(Exception exSocket)
		{
			Console.WriteLine(exSocket.Message);
			mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
			mainForm.SetFromStyleDirectLaunchEndFailure();
		}
		
		if(tryCount == 3)
		{
			mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
			mainForm.SetFromStyleDirectLaunchEndFailure();
		}

		Console.WriteLine("認証チェック. ret=" + ret.ToString());
		return ret;
	}
	
	/******************************************************
	 * 関数名：CancelAuth
	 * 機　能：認証の呼び出しをキャンセルする
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public int CancelAuth(IPEndPoint useEP, string palroIP, string serialNum)
	{
		int tryCount = 0;
		int ret = -1;
		
		if(noLauncher && palroSerial == serialNum)
		{
			return 1;
		}
		
		try
		{
			using UdpClient recvSock = new UdpClient(selectorPort);
			
			recvSock.DontFragment = true;
			// Shorter 3 s wait per attempt than the authentication requests, so a silent robot
			// costs about 9 s here.
			recvSock.Client.ReceiveTimeout = 3000;

			using Socket sendSock = new Socket(
				AddressFamily.InterNetwork,
				SocketType.Dgram,
				ProtocolType.Udp);
			
			sendSock.SetSocketOption(
				SocketOptionLevel.Socket,
				SocketOptionName.ReuseAddress, 1);
			
			byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(cancelauthMsg);
			IPEndPoint sendEndPoint
			   = new IPEndPoint(IPAddress.Parse(palroIP), palroPort);

			sendSock.Bind(useEP);

			for(tryCount = 0; tryCount < 3; tryCount++)
			{
				try
				{

					Console.WriteLine("認証キャンセル. 送信=" + cancelauthMsg);
					sendSock.SendTo(sendBytes, sendEndPoint);

					IPEndPoint pc = null;
					byte[] recvData = recvSock.Receive(ref pc);
					string st = System.Text.Encoding.UTF8.GetString(recvData);

					string[] strArray = st.Split(' ');
					// Any two-token reply whose second token is CANCELAUTH counts; the first token
					// is not checked. The result is 0 on success and -1 otherwise.
					if(strArray.Count() == 2)
					{
						if(strArray[1] == "CANCELAUTH")
						{
							Console.WriteLine("[" + st + "]認証キャンセル");
							ret = 0;
							break;
						}
					}

				}
				catch(Exception exReceive)
				{
					Console.WriteLine(exReceive.Message);
				}
			}
			recvSock.Close();
		}
		catch(Exception exSocket)
		{
			Console.WriteLine(exSocket.Message);
			mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
			mainForm.SetFromStyleDirectLaunchEndFailure();
		}
		
		if(tryCount == 3)
		{
			mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
			mainForm.SetFromStyleDirectLaunchEndFailure();
		}
		return ret;
	}

	/******************************************************
	 * 関数名：LaunchPalroApplication
	 * 機　能：パロのアプリケーションを起動する
	 * 注　意：
	 * 引き数：
	 * 	なし
	 * 戻り値：なし
	 * 　なし
	 ******************************************************/
	public int LaunchPalroApplication(IPEndPoint useEP, string palroIP, string serialNum)
	{
		int tryCount = 0;
		int ret = -1;
		
		if(noLauncher && palroSerial == serialNum)
		{
			return 1;
		}
		
		// With no launch command, no request is sent. The callback runs, the ready message is
		// shown, and the form closes after one second with result 2. A null command is not caught
		// by this test: GetBytes(null) below throws and the timeout notice is shown.
		if(this.launcherCmd == "")
		{
			//起動後のパロへのアクセスが遅い問題対策用の処理
			if(indifunc!=null)
			{
				indifunc();
			}

			mainForm.SetDescription("準備ができました。","","", lastIcon);
			mainForm.SetIcon(3);
			// DoEvents lets the form repaint the ready message before the one-second Sleep blocks
			// this thread.
			Application.DoEvents();
			System.Threading.Thread.Sleep(1000);
			mainForm.FormClose();
			ret = 2;


			return ret;
		}

		try
		{
			using UdpClient recvSock = new UdpClient(selectorPort);
			
			recvSock.DontFragment = true;
			// 1 s per attempt, so three silent attempts take about 3 s before the fallback below.
			recvSock.Client.ReceiveTimeout = 1000;

			using Socket sendSock = new Socket(
				AddressFamily.InterNetwork,
				SocketType.Dgram,
				ProtocolType.Udp);
			
			sendSock.SetSocketOption(
				SocketOptionLevel.Socket,
				SocketOptionName.ReuseAddress, 1);
			
			byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(launcherCmd);
			IPEndPoint sendEndPoint
			   = new IPEndPoint(IPAddress.Parse(palroIP), palroPort);

			sendSock.Bind(useEP);

			mainForm.SetDescription(readyMsg, "", "", null);
			mainForm.SetIcon(2);
			Application.DoEvents();

			//３回送信する
			for(tryCount = 0; tryCount < 3; tryCount++)
			{
				try
				{
					sendSock.SendTo(sendBytes, sendEndPoint);

					IPEndPoint pc = null;
					byte[] recvData = recvSock.Receive(ref pc);
					string st = System.Text.Encoding.UTF8.GetString(recvData);

					string[] strArray = st.Split(' ');
					// Replies are told apart by token count. Three tokens, "ACK|NAK LAUNCH CTRP",
					// mean an old version. Four tokens, "ACK LAUNCH CTRP ver", mean success. Five
					// tokens, "NAK LAUNCH CTRP ver reason", mean failure: VERSION shows the
					// old-version notice, and any other reason shows busy.
					if( strArray.Count() == 3 )
					{
						if(strArray[1] == "LAUNCH" && strArray[2] == "CTRP")
						{
							if(strArray[0] == "ACK")
							{
								mainForm.SetDescription(notice_olds_01, notice_olds_02, notice_olds_03, null);
								mainForm.SetFromStyleDirectLaunchEndFailure();
								Console.WriteLine("[" + st + "]起動失敗：古い");
								break;
							}
							else if(strArray[0] == "NAK")
							{
								mainForm.SetDescription(notice_olds_01, notice_olds_02, notice_olds_03, null);
								mainForm.SetFromStyleDirectLaunchEndFailure();
								Console.WriteLine("[" + st + "]起動失敗：古い");
								break;
							}
						}
					}
					else if( strArray.Count() == 4 ) //2017/07/31追加
					{
						if(strArray[1] == "LAUNCH" && strArray[2] == "CTRP")
						{
							String strVersionInfo = strArray[3];
							Console.WriteLine("SapieVersion[" + strVersionInfo + "]");
							
							if(strArray[0] == "ACK")
							{
								//起動後のパロへのアクセスが遅い問題対策用の処理
								if(indifunc!=null)
								{
									indifunc();
								}

								mainForm.SetDescription("準備ができました。","","", lastIcon);
								mainForm.SetIcon(3);
								Application.DoEvents();
								System.Threading.Thread.Sleep(1000);
								mainForm.FormClose();
								ret = 2;
								
								Console.WriteLine("[" + st + "]起動成功");
								break;
							}
						}
					}
					else if( strArray.Count() == 5 )
					{
						if(strArray[1] == "LAUNCH" && strArray[2] == "CTRP")
						{
							String strVersionInfo = strArray[3];
							Console.WriteLine("SapieVersion[" + strVersionInfo + "]");

							if(strArray[0] == "NAK")
							{
								if(strArray[4] == "VERSION")
								{
									mainForm.SetDescription(notice_olds_01, notice_olds_02, notice_olds_03, null);
									mainForm.SetFromStyleDirectLaunchEndFailure();
									Console.WriteLine("[" + st + "]起動失敗：古い");
									break;
								}
								else if(strArray[4] == "BUSY")
								{
									mainForm.SetDescription(notice_busy_01, notice_busy_02, notice_busy_03, null);
									mainForm.SetFromStyleDirectLaunchEndFailure();
									Console.WriteLine("[" + st + "]起動失敗：忙しい");
									break;
								}
								else
								{
									mainForm.SetDescription(notice_busy_01, notice_busy_02, notice_busy_03, null);
									mainForm.SetFromStyleDirectLaunchEndFailure();
									Console.WriteLine("[" + st + "]起動失敗：その他（とりあえず忙しいを表示）");
									break;
								}
							}
						}
					}
					
				}
				catch(SocketException exSend)
				{
					Console.WriteLine("ソケットエラー：" + exSend.ErrorCode.ToString() + ":" + exSend.Message);
				}
				catch(Exception exReceive)
				{
					Console.WriteLine(exReceive.Message);
				}
			}
			recvSock.Close();
			
			// Three attempts with no decisive reply are treated as a successful launch. Failure
			// replies break earlier with tryCount below 3, so ret stays -1.
			if(tryCount >= 3)
			{
				//起動後のパロへのアクセスが遅い問題対策用の処理
				if(indifunc!=null)
				{
					indifunc();
				}

				mainForm.SetDescription("準備ができました。","","", lastIcon);
				mainForm.SetIcon(3);
				Application.DoEvents();
				System.Threading.Thread.Sleep(1000);
				mainForm.FormClose();
				ret = 2;
				return ret;
			}

		}
		catch(Exception exSocket)
		{
			Console.WriteLine("接続時エラー：" + exSocket.Message);
			mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
			mainForm.SetFromStyleDirectLaunchEndFailure();
		}
		
		if(tryCount == 5)
		{
			Console.WriteLine("リトライ 5");
			mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
			mainForm.SetFromStyleDirectLaunchEndFailure();
		}
		
		// The result is 2 on success, 1 for the noLauncher shortcut, and -1 after a failure reply
		// or a socket exception.
		return ret;
	}

	/******************************************************
	 * 関数名：AppWakeupReady
	 * 機　能：Sapieアプリケーションの準備完了通知を待つスレッドを
	 * 　　　　作成し、開始を通知する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	public void AppWakeupReady(IPEndPoint useEP, string palroIP)
	{
		// A new background thread is made on each call and replaces the reference the finalizer
		// joins.
		launchResultRecv = new Thread(new ThreadStart(AppWakeupReceive));
		launchResultRecv.IsBackground = true;
		launchResultRecv.Start();
	}

	/******************************************************
	 * 関数名：AppWakeupReceive
	 * 機　能：Sapieアプリケーションの準備完了通知を受信する
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	private void AppWakeupReceive()
	{

		bool bIsReady = false;
		// The receive socket is bound to selectorPort, the same port used by the search and the
		// request methods; those sockets must already be closed when this thread starts, or this
		// constructor throws and the timeout message below is shown.
		UdpClient recvSock = null;
		try
		{
			recvSock = new UdpClient(selectorPort);
			recvSock.DontFragment = true;
			recvSock.Client.ReceiveTimeout = 60000;

			IPEndPoint ipDp = null;
			// A single receive of up to 60 s. Only the exact text "REQ READY CTRP" counts;
			// anything else, or a timeout, leads to the timeout notice.
			byte[] recvData = recvSock.Receive(ref ipDp);
			
			if(System.Text.Encoding.UTF8.GetString(recvData) == "REQ READY CTRP")
			{
				// Closed before SendLaunchResult, because that method binds its own socket to the
				// same selectorPort.
				recvSock.Close();
				bIsReady = true;
				
				// SendLaunchResult returns only when selectorEnd is set or one of its receives
				// fails. The ready message and form close therefore come after that, typically
				// once 5 s pass with no further datagram.
				SendLaunchResult();
				//起動後のパロへのアクセスが遅い問題対策用の処理
				if(indifunc!=null)
				{
					indifunc();
				}

				mainForm.SetDescription("準備ができました。","","", lastIcon);
				mainForm.SetIcon(3);
				Thread.Sleep(1000);
				mainForm.FormClose();
			}
		}
		catch(Exception exReceive)
		{
			Console.WriteLine(exReceive.Message);
		}
		
		//準備完了処理を受け取れなかった場合
		if(bIsReady == false)
		{
			mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
			mainForm.SetErrorStatus();
			mainForm.SetFromStyleDirectLaunchEndFailure();
		}

		// In the success case this closes a client that is already closed; the ?. covers the case
		// where the constructor threw.
		recvSock?.Close();
	}
	
	/******************************************************
	 * 関数名：SendLaunchResult
	 * 機　能：Sapieアプリケーションに、受け取りOK　の合図を送る
	 * 注　意：
	 * 引き数：
	 * 　なし
	 * 戻り値：
	 * 　なし
	 ******************************************************/
	private void SendLaunchResult()
	{
		try
		{
			bool bRetryFlag = true;
			byte[] recvdone = System.Text.Encoding.UTF8.GetBytes("ACK READY CTRP");
			
			using UdpClient recvSock = new UdpClient(selectorPort);
			recvSock.DontFragment = true;
			recvSock.Client.ReceiveTimeout = 5000;
			
			IPEndPoint recvEndPoint
			   = new IPEndPoint(IPAddress.Parse(mainForm.GetSelectedPalro()), appPort);

			// Sends once, then sends again each time another "REQ READY CTRP" arrives, so a robot
			// that repeats its request gets a fresh acknowledgement. Other datagrams are read and
			// ignored. With no datagram for 5 s, Receive throws and the loop ends in the catch.
			while(selectorEnd == false)
			{
				if(bRetryFlag == true)
				{
					// Sent from the socket bound to selectorPort, so the acknowledgement leaves
					// from the same port the ready message arrived on.
					recvSock.Send(recvdone, recvdone.Length, recvEndPoint);
					bRetryFlag = false;
				}
                
                IPEndPoint ipDp = null;
				byte[] recvData = recvSock.Receive(ref ipDp);
				
				if(System.Text.Encoding.UTF8.GetString(recvData) == "REQ READY CTRP")
				{
					bRetryFlag = true;
				}
				else
				{
					bRetryFlag = false;
				}
			}
			
			recvSock.Close();

		}
		catch(Exception exSendTask)
		{
			Console.WriteLine(exSendTask.Message);
		}
	}

}
}
