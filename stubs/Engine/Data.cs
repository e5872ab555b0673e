// Stand-in for the game's engine, which is not available: the data file (Content/<file>.xml),
// read with System.Xml.Linq into layers, character templates, weapons, triggers, arenas and levels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Engine.Games;
using Engine.Gui;
using Engine.Online;

namespace Engine.Games.Action
{
	public class CCharacterTemplate
	{
		public string ClassName { get; internal set; }
		public string Name { get; internal set; }
		public int Team { get; internal set; }
		public CCharacterParams.EOwner Owner { get; internal set; }
		public float WalkSpeed { get; internal set; }
		public float RunSpeed { get; internal set; }
		public Microsoft.Xna.Framework.Vector2 LookSpeed { get; internal set; }
		public TVector2 LookSensitivityFactor { get; internal set; }
		public int MaxDamage { get; internal set; }
		public float CapsuleHeight { get; internal set; }
		public string[] Weapons { get; internal set; }
		public string[] Animations { get; internal set; }
		public string CustomProperties { get; internal set; }
		public string DisplayLayer { get; internal set; }

		/// <summary>
		/// Null when the template has no custom properties.
		/// </summary>
		public CPropertyParser GetCustomProperties()
		{
			return string.IsNullOrEmpty( CustomProperties ) ? null : new CPropertyParser( CustomProperties );
		}
	}

	public class CWeaponParams
	{
		public string Name { get; internal set; }
		public string ClassName { get; internal set; }
		public string Icon { get; internal set; }
		public int ClipSize { get; internal set; }
		public int Clips { get; internal set; }
		public int Damage { get; internal set; }
		public float Reach { get; internal set; }
		public float Weight { get; internal set; }
		public bool SingleShot { get; internal set; }
		public float FireRate { get; internal set; }
		public string CustomProperties { get; internal set; }

		public CPropertyParser GetCustomProperties()
		{
			return string.IsNullOrEmpty( CustomProperties ) ? null : new CPropertyParser( CustomProperties );
		}
	}

	public class CTriggerParams
	{
		public string Name;
		public int Id;
		public int ItemAmount;
	}

	public class CLevelParams
	{
		public int GameModeId { get; internal set; }
		public int StageId { get; internal set; }
		public string LevelDescription { get; internal set; }
		public string ArenaName { get; set; }
		public int Difficulty { get; set; }
		public string LocalCharacterSpawnPoints { get; internal set; }
		public string CustomProperties { get; internal set; }
		public int[] CpuTemplates { get; internal set; }
		public string ResultsLayer { get; internal set; }
		public string CharacterManagerClass { get; internal set; }
		public bool PublishScores { get; internal set; }
		public TTime TimeLimit { get; internal set; }
		public int ScoreLimit { get; internal set; }
	}

	public class CDatabase
	{
		public static CDatabase Singleton { get; private set; }

		public string StartLayer { get; private set; }
		public string ProfileClass { get; private set; }
		public string GamerName { get; private set; }
		public int Version { get; private set; }
		internal List<CLayerParams> Layers = new List<CLayerParams>();
		internal List<CCharacterTemplate> Templates = new List<CCharacterTemplate>();
		internal List<CArenaParams> Arenas = new List<CArenaParams>();
		internal List<CLevelParams> Levels = new List<CLevelParams>();
		internal List<CSessionInfo> Sessions = new List<CSessionInfo>();
		private Dictionary<string, CWeaponParams> mWeapons = new Dictionary<string, CWeaponParams>();
		private Dictionary<string, CTriggerParams> mTriggers = new Dictionary<string, CTriggerParams>();

		private static float F( XElement e, string name ) { return float.Parse( (string) e.Attribute( name ) ?? "0", CultureInfo.InvariantCulture ); }
		private static int I( XElement e, string name ) { return (int?) e.Attribute( name ) ?? 0; }
		private static string S( XElement e, string name ) { return (string) e.Attribute( name ); }
		private static float[] V( XElement e, string name )
		{
			return CStringHelper.SplitSpaceSeparated( S( e, name ) ).Select( v => float.Parse( v, CultureInfo.InvariantCulture ) ).ToArray();
		}
		private static TVector3 V3( XElement e, string name ) { float[] v = V( e, name ); return new TVector3( v[0], v[1], v[2] ); }

		internal static void Load( string path, string paramsName )
		{
			XElement root = XDocument.Load( path ).Root;
			if ( root.Name.LocalName != paramsName ) throw new Exception( path + " holds no " + paramsName );
			CDatabase db = new CDatabase();
			db.StartLayer = S( root, "StartLayer" );
			db.ProfileClass = S( root, "ProfileClass" );
			db.GamerName = S( root, "GamerName" );
			db.Version = I( root, "Version" );
			foreach ( XElement e in root.Descendants( "Layer" ) ) db.Layers.Add( new CLayerParams( e ) );
			foreach ( XElement e in root.Descendants( "Template" ) )
			{
				float[] look = V( e, "LookSpeed" ), factor = V( e, "LookSensitivityFactor" );
				db.Templates.Add( new CCharacterTemplate
				{
					ClassName = S( e, "Class" ), Name = S( e, "Name" ), Team = I( e, "Team" ),
					Owner = (CCharacterParams.EOwner) Enum.Parse( typeof( CCharacterParams.EOwner ), S( e, "Owner" ) ),
					WalkSpeed = F( e, "WalkSpeed" ), RunSpeed = F( e, "RunSpeed" ),
					LookSpeed = new Microsoft.Xna.Framework.Vector2( look[0], look[1] ), LookSensitivityFactor = new TVector2( factor[0], factor[1] ),
					MaxDamage = I( e, "MaxDamage" ), CapsuleHeight = F( e, "CapsuleHeight" ),
					Weapons = CStringHelper.SplitCommaSeparated( S( e, "Weapons" ), true ),
					Animations = CStringHelper.SplitCommaSeparated( S( e, "Animations" ), true ),
					CustomProperties = S( e, "CustomProperties" ), DisplayLayer = S( e, "Display" )
				} );
			}
			foreach ( XElement e in root.Descendants( "Weapon" ) )
			{
				db.mWeapons[S( e, "Name" )] = new CWeaponParams
				{
					Name = S( e, "Name" ), ClassName = S( e, "Class" ), Icon = S( e, "Icon" ), ClipSize = I( e, "ClipSize" ),
					Clips = I( e, "Clips" ), Damage = I( e, "Damage" ), Reach = F( e, "Reach" ), Weight = F( e, "Weight" ),
					SingleShot = (bool?) e.Attribute( "SingleShot" ) ?? false, FireRate = F( e, "FireRate" ),
					CustomProperties = S( e, "CustomProperties" )
				};
			}
			foreach ( XElement e in root.Descendants( "Trigger" ) )
			{
				db.mTriggers[S( e, "Name" )] = new CTriggerParams { Name = S( e, "Name" ), Id = I( e, "Id" ), ItemAmount = I( e, "ItemAmount" ) };
			}
			foreach ( XElement e in root.Descendants( "Arena" ) )
			{
				CArenaParams arena = new CArenaParams { ArenaName = S( e, "Name" ), Min = V3( e, "Min" ), Max = V3( e, "Max" ) };
				foreach ( XElement b in e.Elements( "Bone" ) ) arena.Bones[S( b, "Name" )] = TMatrix.CreateWorld( V3( b, "Position" ), V3( b, "Forward" ) );
				foreach ( XElement p in e.Elements( "Pickup" ) ) arena.Pickups.Add( new KeyValuePair<string, TVector3>( S( p, "Trigger" ), V3( p, "Position" ) ) );
				db.Arenas.Add( arena );
			}
			foreach ( XElement e in root.Descendants( "Level" ) )
			{
				db.Levels.Add( new CLevelParams
				{
					GameModeId = I( e, "GameMode" ), StageId = I( e, "StageId" ), LevelDescription = S( e, "Description" ),
					ArenaName = S( e, "Arena" ), Difficulty = I( e, "Difficulty" ),
					LocalCharacterSpawnPoints = S( e, "LocalCharacterSpawnPoints" ), CustomProperties = S( e, "CustomProperties" ),
					CpuTemplates = V( e, "CpuTemplates" ).Select( v => (int) v ).ToArray(), ResultsLayer = S( e, "ResultsLayer" ),
					CharacterManagerClass = S( e, "CharacterManager" ), PublishScores = (bool?) e.Attribute( "PublishScores" ) ?? false,
					TimeLimit = TTime.FromMilliseconds( I( e, "TimeLimit" ) ), ScoreLimit = I( e, "ScoreLimit" )
				} );
			}
			foreach ( XElement e in root.Descendants( "Session" ) )
			{
				db.Sessions.Add( new CSessionInfo { HostName = S( e, "Host" ), Version = I( e, "Version" ), Players = I( e, "Players" ), MaxPlayers = I( e, "MaxPlayers" ) } );
			}
			Singleton = db;
		}

		public CArenaParams GetArenaParams( int index )
		{
			return index >= 0 && index < Arenas.Count ? Arenas[index] : null;
		}

		public CArenaParams GetArenaParams( string name )
		{
			return Arenas.FirstOrDefault( a => a.ArenaName == name );
		}

		public CCharacterTemplate GetTemplate( int index ) { return Templates[index]; }

		public CWeaponParams GetWeaponParams( string name ) { return mWeapons[name]; }

		public CTriggerParams GetTriggerParams( string name ) { return mTriggers[name]; }

		public List<CLevelParams> GetLevels( int gameModeId ) { return Levels.Where( l => l.GameModeId == gameModeId ).ToList(); }
	}
}
