/*
 * Loads character price data from a JSON text resource into a static dictionary keyed by id. Init
 * reads the "Data" array, builds one CharData per entry from its id, price and type fields, and
 * sets isInited after the loop. The instance() accessor creates one object lazily, but the
 * dictionary is static and shared by every instance.
 */
using System.Collections.Generic;
using IDS;

public class CharacterManager
{
	private const string ConfigFilePath = "CharsCfg";
	private static CharacterManager _instance;

	public bool isInited;

	/// <summary>
	/// Filled by Init through indexer assignment, so an id that appears twice keeps the later
	/// entry.
	/// </summary>
	public static readonly Dictionary<int, CharData> charDataList = new Dictionary<int, CharData>();

	public class CharData
	{
		public int id;
		public int price;
		public int currencyType;

		public CharData( int id, int price, int type )
		{
			this.id = id;
			this.price = price;
			this.currencyType = type;
		}
	}

	//单例
	public static CharacterManager instance()
	{
		if( null == _instance )
		{
			_instance = new CharacterManager();
		}
		return _instance;
	}

	public void Init()
	{
		UnityEngine.Debug.LogError( "init !!!!" );
		UnityEngine.TextAsset text = UnityEngine.Resources.Load( ConfigFilePath ) as UnityEngine.TextAsset;
		string str = text.text;
		// The asset is unloaded once its text has been copied into str, before parsing starts.
		UnityEngine.Resources.UnloadAsset( text );
		JSONNode decodedString = JSON.Parse( str );
		JSONNode dataNode = decodedString[ "Data" ];

		foreach( JSONNode chatNode in dataNode.AsArray )
		{
			try
			{
				int chatId = chatNode[ "id" ].AsInt;
				int price = chatNode[ "price" ].AsInt;
				int typeInt = chatNode[ "type" ].AsInt;
				CharData data = new CharData( chatId, price, typeInt );
				charDataList[ chatId ] = data;
			}
			catch( System.Exception e )
			{
				// An entry that throws is logged and skipped, and the remaining entries still
				// load.
				UnityEngine.Debug.LogError( "CharsCfg error ! " + e.StackTrace );
			}
		}

		isInited = true;
	}
}
