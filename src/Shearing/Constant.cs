using System;
using System.Text.RegularExpressions;
using Mapbox.Unity.Utilities;
using UnityEngine;
using Mapbox.Utils;

namespace Shearing
{
	public class Constant
	{

		/// <summary>
		/// Pro Prod server IP, used in all modes; the setting SHEARING_SERVER_IP points it at another host.
		/// </summary>
		public static readonly String IP = Environment.GetEnvironmentVariable("SHEARING_SERVER_IP") ?? "203.0.113.10";

		/// <summary>
		/// Pro Prod server port, used in all modes; the setting SHEARING_SERVER_PORT points it at another port.
		/// </summary>
		public static readonly int port = int.Parse(Environment.GetEnvironmentVariable("SHEARING_SERVER_PORT") ?? "3014");

		/// <summary>
		/// Message timeout
		/// </summary>
		public const int MESSAGE_TIMEOUT = 3000;//Mil.sec

		/// <summary>
		/// 连接超时
		/// </summary>
		public const int CONNECTION_TIMEOUT = 5000;

		/// <summary>
		/// GPS坐标同步上传定时，单位秒
		/// </summary>
		public const float GPS_SYNC_INTERVAL = 5f;

		/// <summary>
		/// 每天羊毛收取上限
		/// </summary>
		public const int LimitSheepWool = 10800;

		/// <summary>
		/// 地图区域缩放等级，也暗指区域编号
		/// </summary>
		static int zoneZoomLevel = 15;

		public static int ZoneZoomLevel
		{
			get { return zoneZoomLevel; }
		}


		/// <summary>
		/// 经验换算等级
		/// </summary>
		/// <returns>换算等级.</returns>
		/// <param name="exp">经验值.</param>
		public static int ExpToLv ( int exp )
		{
			int n = 1;

			while (n <= 40)
			{
				int need = LvNeedExp ( n );
				if (exp < need) return n;
				exp -= need;
				n++;
			}

			return n;
		}


		public static string ZoneMatch ( float x, float y )
		{
			// x is longitude and y latitude; the library takes latitude first.
			Vector2d tile =Conversions.LatitudeLongitudeToTileId(y,x,zoneZoomLevel);
			int tileX = (int)tile.x;
			int tileY = (int)tile.y;

			// Id = tileX + tileY * 2^15, so tile (2, 2) becomes "65538". At zoom 15 the largest id
			// is 1073741823, which still fits an int for ZoneXY.
			return ((tileX + tileY * Math.Pow ( 2.0, zoneZoomLevel ))).ToString ();

		}
		/// <summary>
		/// Inverse of ZoneMatch: "65538" gives {2, 2}. Returns null for text that is not an int;
		/// the callers below index the result directly, so they need parseable ids.
		/// </summary>
		public static int[] ZoneXY ( string zoneId )
		{
			int id;
			if (int.TryParse ( zoneId, out id )) {//解析zone区域编号
				int x = (int)(id % Math.Pow ( 2.0, zoneZoomLevel ));
				int y = (int)(id / Math.Pow ( 2.0, zoneZoomLevel ));

				return new int[]{ x, y };
			}

			return null;
		}

		/// <summary>
		/// 判断zone2是否为zone1本身或其上下左右相邻的zone
		/// </summary>
		/// <returns><c>true</c>, zone1包含zone2.
		/// <c>false</c>, 反之.</returns>
		/// <param name="zoneId1">Zone identifier1.</param>
		/// <param name="zoneId2">Zone identifier2.</param>
		public static bool ZoneNear ( string zoneId1, string zoneId2 )
		{
			int[] zoneXY1 = ZoneXY ( zoneId1 );
			int[] zoneXY2 = ZoneXY ( zoneId2 );

			// Manhattan distance of at most 1: the same zone or one of four edge neighbours,
			// diagonals excluded.
			return Math.Abs ( zoneXY1 [ 0 ] - zoneXY2 [ 0 ] ) + Math.Abs ( zoneXY1 [ 1 ] - zoneXY2 [ 1 ] ) <= 1;

		}

		/// <summary>
		/// 计算从当前等级升级牧场成本
		/// </summary>
		/// <returns>升级成本</returns>
		/// <param name="Lv">牧场当前等级</param>
		public static float UpPastureCost (int Lv)
		{
			int result = 0;

			switch (Lv) {
			case 1:
				result = 100000;
				break;
			case 2:
				result = 250000;
				break;
			case 3:
				result = 500000;
				break;
			case 4:
				result = 1250000;
				break;
			}

			return result;
		}

		/// <summary>
		/// 根据牧场等级和损坏状态计算羊毛产出
		/// </summary>
		/// <returns>羊毛产出</returns>
		/// <param name="Lv">牧场等级</param>
		/// <param name="damageState">损坏状态</param>
		public static int WoolProfit ( int Lv, DamageState damageState )
		{
			// Reduces to 2^Lv * 25 * (3 - state): level 2 gives 300 at state 0 and 100 at state 2;
			// a state value of 3 yields nothing.
			return (int)(Math.Pow ( 2.0, Lv ) * 100.0 / 2.0 * (3 - (int)damageState) * 0.5);
		}


		/// <summary>
		/// X方向指定区域编号的邻居id
		/// </summary>
		/// <returns>新区域编号</returns>
		/// <param name="zoneId">zone的id.</param>
		public static string ZoneWest ( string zoneId )
		{
			int[] zoneXY = ZoneXY ( zoneId );
			// No wrapping within the row: west of x 0 encodes an id that decodes as x 32767 on row
			// y - 1.
			return ZoneIdFromIndex ( zoneXY [ 0 ] - 1, zoneXY [ 1 ] );

		}

		/// <summary>
		/// X方向指定区域编号的邻居id
		/// </summary>
		/// <returns>新区域编号</returns>
		/// <param name="zoneId">zone的id.</param>
		public static string ZoneEast ( string zoneId )
		{
			int[] zoneXY = ZoneXY ( zoneId );
			return ZoneIdFromIndex ( zoneXY [ 0 ] + 1, zoneXY [ 1 ] );

		}


		/// <summary>
		/// Y方向指定区域编号的邻居id
		/// </summary>
		/// <returns>新区域编号</returns>
		/// <param name="zoneId">zone的id.</param>
		public static string ZoneNorth ( string zoneId )
		{
			int[] zoneXY = ZoneXY ( zoneId );
			return ZoneIdFromIndex ( zoneXY [ 0 ], zoneXY [ 1 ] - 1 );
		}

		/// <summary>
		/// Y方向指定区域编号的邻居id
		/// </summary>
		/// <returns>新区域编号</returns>
		/// <param name="zoneId">zone的id.</param>
		public static string ZoneSouth ( string zoneId )
		{
			int[] zoneXY = ZoneXY ( zoneId );
			return ZoneIdFromIndex ( zoneXY [ 0 ], zoneXY [ 1 ] + 1 );
		}




		/// <summary>
		/// 牧场当前等级可以容纳的羊毛总量
		/// </summary>
		/// <returns>The wool.</returns>
		/// <param name="lv">Lv.</param>
		public static int TotalWool ( int lv )
		{
			int result = 0;
			switch (lv) {
			case 1:
				result = 150000;
				break;
			case 2:
				result = 300000;
				break;
			case 3:
				result = 600000;
				break;
			case 4:
				result = 1500000;
				break;
			case 5:
				// Level 5 capacity is effectively unlimited; unknown levels hold 0.
				result = 99999999;
				break;
			}

			return result;
		}

		/// <summary>
		/// 牧场当前等级一轮羊毛产出花费的时间（小时）
		/// </summary>
		/// <returns>小时</returns>
		/// <param name="lv">Lv.</param>
		public static int MaxProfitTime ( int lv )
		{
			// Level 1 takes 24 hours, level 4 takes 60.
			return 12 * (lv + 1);
		}

		/// <summary>
		/// 系统定义的升级需要的经验
		/// </summary>
		/// <returns>升级需要的经验</returns>
		/// <param name="lv">所在等级</param>
		public static int LvNeedExp ( int lv )
		{

			return Mathf.FloorToInt ( 1000 * (Mathf.Pow ( 2, lv / 10f )) );
		}

		public static int UpBuildingCost ( string id, int lv )
		{
			int result = 0;
			// Levels outside 1 to 4 cost 0.
			switch (lv) {
			case 1:
				result = 50000;
				break;
			case 2:
				result = 150000;
				break;
			case 3:
				result = 350000;
				break;			
			case 4:
				result = 800000;
				break;
			}
			return result;
		}

		/// <summary>
		/// 获取大炮攻击倍数
		/// </summary>
		/// <returns>攻击力倍数</returns>
		/// <param name="lv">等级.</param>
		public static float GetBigGunAttack ( int lv )
		{
			// Level 1 adds nothing; each level adds 0.25, so level 5 gives 1.0.
			return 0.25f * (lv - 1);

		}

		/// <summary>
		/// 获取城墙耐久
		/// </summary>
		/// <returns>耐久值</returns>
		/// <param name="lv">城墙等级</param>
		public static int GetCityWallDurability ( int lv )
		{
			int durability = 0;
			// Unknown levels give 0 durability.
			switch (lv) {
			case 1:
				durability = 100;
				break;
			case 2:
				durability = 250;
				break;
			case 3:
				durability = 500;
				break;
			case 4:
				durability = 1000;
				break;
			case 5:
				durability = 2500;
				break;

			}
			return durability;
		}


		/// <summary>
		/// 获取栅栏防御增强
		/// </summary>
		/// <returns>The fence defence.</returns>
		/// <param name="lv">Lv.</param>
		public static float GetFenceDefence ( int lv )
		{

			return 0.1f * lv;
		}

		/// <summary>
		/// 获取仓库防御增强
		/// </summary>
		/// <returns>仓库防御增强倍数.</returns>
		/// <param name="lv">等级</param>
		public static float GetWareHouseDefence ( int lv )
		{
			// Level 1 gives 0.3.
			return 0.1f * lv + 0.2f;
		}

		/// <summary>
		/// 获取草地防止增幅
		/// </summary>
		/// <returns>防御增幅倍数.</returns>
		/// <param name="lv">等级</param>
		public static float GetMeadowAddition ( int lv )
		{
			return 0.1f * lv;
		}

		/// <summary>
		/// 根据牧场等级获取牧场初始耐久度
		/// </summary>
		/// <returns>耐久度.</returns>
		/// <param name="lv">牧场等级</param>
		public static int GetPastureDurability ( int lv )
		{
			if (lv == 1)
				return 500;
			else if (lv == 2)
				return 1000;
			else if (lv == 3)
				return 2500;
			else if (lv == 4)
				return 5000;
			else if (lv == 5)
				return 10000;
			// Unknown levels fall back to the level 1 value.
			return 500;
		}

		/// <summary>
		/// 计算2个邻zone距离
		/// </summary>
		/// <returns>距离.</returns>
		/// <param name="zoneId1">Zone Identifier 1.</param>
		/// <param name="zoneId2">Zone Identifier 2.</param>
		public static int ZoneDistance ( string zoneId1, string zoneId2 )
		{

			int[] zoneXY1 = ZoneXY ( zoneId1 );
			int[] zoneXY2 = ZoneXY ( zoneId2 );


			// Chebyshev distance, so a diagonal step counts as 1: tiles (0,0) and (2,1) are 2
			// apart.
			return Math.Max ( Math.Abs ( zoneXY1 [ 0 ] - zoneXY2 [ 0 ] ), Math.Abs ( zoneXY1 [ 1 ] - zoneXY2 [ 1 ] ) );
		}

		/// <summary>
		/// 通过区域的坐标计算出区域编号
		/// </summary>
		/// <returns>新区域编号</returns>
		/// <param name="x">区域X坐标</param>
		/// <param name="y">区域Y坐标</param>
		public static string ZoneIdFromIndex ( int x, int y )
		{
			return ((x + y * Math.Pow ( 2.0, Constant.zoneZoomLevel ))).ToString () ;
		}

		/// <summary>
		/// 根据zone的编号获取zone正中心的世界经纬度
		/// </summary>
		/// <returns>Vector2坐标，x是纬度，y是经度.</returns>
		/// <param name="zoneId">Zone identifier.</param>
		public static Vector2 ZoneCenterPoint ( string zoneId )
		{
			int[] xy = ZoneXY (zoneId);
			Vector2d center = Conversions.TileIdToCenterLatitudeLongitude ( xy[0], xy[1], Constant.ZoneZoomLevel );
			// Narrowing to float keeps about seven significant digits, so the centre is
			// approximate.
			return new Vector2 ( (float)center.x, (float)center.y );
		}


		/// <summary>
		/// 根据zone的编号获取zone正中心的墨卡托坐标
		/// </summary>
		/// <returns>Vector2d墨卡托坐标.</returns>
		/// <param name="zoneId">Zone identifier.</param>
		public static Vector2d ZoneCenterMercatorPoint ( string zoneId )
		{
			int[] xy = ZoneXY ( zoneId );
			return Conversions.TileBounds(new Vector2(xy[0],xy[1]), Constant.ZoneZoomLevel).Center;
		}

		/// <summary>
		/// 获取zone在unity墨卡托地图的一个邻居zone的世界坐标距离，也即一个zonepoint的邻居相距的米数
		/// </summary>
		/// <returns>距离.</returns>
		public static float ZoneMercatorMeter ()
		{
			// Uses latitude 0 because Mercator map units keep the equator scale; one tile is about
			// 1223 m at zoom 15.
			return Conversions.GetTileScaleInMeters (0f,  Constant.zoneZoomLevel) * 256;
		}

		/// <summary>
		/// 获取zone在纬度上所占的米数
		/// </summary>
		/// <returns>距离.</returns>
		/// <param name="latitude">纬度.</param>
		public static float ZoneMeter ( float latitude )
		{
			// Shrinks with cos(latitude): about 611 m at 60 degrees.
			return Conversions.GetTileScaleInMeters ( latitude, Constant.zoneZoomLevel ) * 256;
		}

		/// <summary>
		/// 判断一个账户名字符串是否满足规则
		/// </summary>
		/// <returns><c>true</c>满足规则<c>false</c>不满足规则.</returns>
		/// <param name="name">Name.</param>
		public static bool IsInValidName ( string name )
		{
			int number = -1;
			// Returns true when the name is invalid: any text int.TryParse reads as 0 to 9,
			// including " 7" or "+7".
			if (int.TryParse ( name, out number ) && number >= 0 && number < 10)
				return true;
			return false;
		}


		/// <summary>
		/// 根据牧场等级获取最大影响半径
		/// </summary>
		/// <returns>准则</returns>
		/// <param name="pastureLevel">牧场等级</param>
		public static float PastureVisibleRadius (int pastureLevel)
		{
			const float error = 0.5f;
			if (pastureLevel > 5)
				Debug.LogWarning ("注意！！牧场等级超出预期范围");
			// Level 1 gives 1.5, level 3 gives 4.5; levels above 5 only log a warning.
			return Mathf.Pow (2, pastureLevel - 1) + error;

		}

		/// <summary>
		/// 根据人物等级获取人物最大可视半径（投石机攻击）
		/// </summary>
		/// <returns>半径</returns>
		/// <param name="playerLevel">人物等级</param>
		public static float PlayerVisibleRadius (int playerLevel)
		{
			if (playerLevel > 40)
				Debug.LogWarning ("注意！！个人等级超出预期范围");
			// Integer division truncates: levels 0 to 9 give 0.5, level 19 gives 1.5, level 40
			// gives 4.5.
			return playerLevel / 10 + 0.5f;
		}

		public static int PlayerVisiblePastureCount (int playerLevel )
		{
			if (playerLevel > 40)
				Debug.LogWarning ("注意！！个人等级超出预期范围");
			// Convert.ToInt32 rounds halves to even: 2.5 becomes 2, 3.5 becomes 4, 4.5 becomes 4,
			// 6.5 becomes 6.
			return Convert.ToInt32 ( playerLevel / 10 + 2.5f );
		}

		public static int PastureVisiblePastureCount ( int pastureLevel )
		{
			if (pastureLevel > 5)
				Debug.LogWarning ("注意！！牧场等级超出预期范围");
			// Halves round to even: levels 1 to 5 give 4, 4, 6, 10, 18.
			return Convert.ToInt32 ( Mathf.Pow ( 2, pastureLevel - 1 )  + 2.5f);
		}

		/// <summary>
		/// The sensitive words.敏感词检查执行
		/// </summary>
		static TextAsset sensitiveWords;

		/// <summary>
		/// 检查是否有敏感词
		/// </summary>
		/// <param name="text">被检测字符串.</param>
		public static string SensitiveWords ( string text )
		{
			if (sensitiveWords == null) {
				// Cached after the first load; the resource must exist, or reading text below
				// throws.
				sensitiveWords = Resources.Load<TextAsset> ( "ConfigurationFiles/SensitiveWords" );
			}
			// The whole file is used as a single regex pattern and recompiled on every call.
			Regex regex = new Regex ( sensitiveWords.text );

			// Each match, whatever its length, becomes a single asterisk.
			return regex.Replace ( text, "*" );
		}


		/// <summary>
		/// 可复用配置编码
		/// </summary>
		public const string scene_0 = "0_InitialScene";
		public const string scene_1 = "1_LoginScene";
		public const string scene_2 = "2_MapScene";
		public const string idle = "Idle";
		public const string pasture_0 = "Pasture_0";
		public const string pasture_1 = "Pasture_1";
		public const string pasture_2 = "Pasture_2";
		public const string rainbow = "Rainbow";
		public const string buildingUp = "BuildingUpgrade";
		public const string shop = "Shop";
		public const string chest = "Chest";
		public const string star = "star";
		public const string clock0 ="Clock_0";
		public const string clock1 ="Clock_1";
		public const string clock2 ="Clock_2";
		public const string logo = "Logo";


	}




}
