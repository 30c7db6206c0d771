// Stand-in for the SDK library GameCommon: the game's controls and the keys bound to them. Each
// control has default key slots; the order of the items is the order of GameControlKeys.
using Engine.UISystem;

namespace GameCommon
{
	public enum GameControlKeys
	{
		Forward,
		Backward,
		Left,
		Right,
		LookUp,
		LookDown,
		LookLeft,
		LookRight,
		Fire1,
		Fire2,
		Jump,
		Crouching,
		Use,
	}

	public class GameControlsManager
	{
		static GameControlsManager instance = new GameControlsManager();

		GameControlItem[] items;

		/// <summary>
		/// One key bound to a control.
		/// </summary>
		public class SystemKeyboardMouseValue
		{
			public SystemKeyboardMouseValue( EKeys key )
			{
				Key = key;
			}

			public EKeys Key { get; set; }
		}

		public class GameControlItem
		{
			GameControlKeys controlKey;
			SystemKeyboardMouseValue[] defaultKeyboardMouseValues;

			public GameControlItem( GameControlKeys controlKey, params EKeys[] keys )
			{
				this.controlKey = controlKey;
				defaultKeyboardMouseValues = new SystemKeyboardMouseValue[ keys.Length ];
				for( int n = 0; n < keys.Length; n++ )
					defaultKeyboardMouseValues[ n ] = new SystemKeyboardMouseValue( keys[ n ] );
			}

			public GameControlKeys ControlKey
			{
				get { return controlKey; }
			}

			/// <summary>
			/// The key slots of the control.
			/// </summary>
			public SystemKeyboardMouseValue[] DefaultKeyboardMouseValues
			{
				get { return defaultKeyboardMouseValues; }
			}
		}

		GameControlsManager()
		{
			items = new GameControlItem[]
			{
				new GameControlItem( GameControlKeys.Forward, EKeys.W, EKeys.Up ),
				new GameControlItem( GameControlKeys.Backward, EKeys.S, EKeys.Down ),
				new GameControlItem( GameControlKeys.Left, EKeys.A, EKeys.Left ),
				new GameControlItem( GameControlKeys.Right, EKeys.D, EKeys.Right ),
				new GameControlItem( GameControlKeys.LookUp ),
				new GameControlItem( GameControlKeys.LookDown ),
				new GameControlItem( GameControlKeys.LookLeft ),
				new GameControlItem( GameControlKeys.LookRight ),
				new GameControlItem( GameControlKeys.Fire1 ),
				new GameControlItem( GameControlKeys.Fire2 ),
				new GameControlItem( GameControlKeys.Jump, EKeys.Space ),
				new GameControlItem( GameControlKeys.Crouching, EKeys.C ),
				new GameControlItem( GameControlKeys.Use, EKeys.E ),
			};
		}

		public static GameControlsManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The controls, in the order of GameControlKeys.
		/// </summary>
		public GameControlItem[] Items
		{
			get { return items; }
		}
	}
}
