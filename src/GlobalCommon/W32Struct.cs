/*
 * Serializable holder for EEPROM calibration data: point counts, axis maxima, and four parallel
 * arrays of raw and calibrated coordinates, each fixed at 25 entries.
 */
using System;

namespace GlobalCommon.Win32Rap.W32Struct {
	/// <summary>
	/// EEPROM内キャリブレーションデータ(ポイントは1行5点の格子に並ぶ)
	/// </summary>
	[Serializable]
	public class TPD_EEPROM_LOAD_DATA {
		public const int MaxPoint = 25;

		public ushort PointNum;
		public ushort PointNum_X;
		public ushort PointNum_Y;
		public ushort XMax;
		public ushort YMax;
		public ushort[] RAW_X = new ushort[MaxPoint];
		public ushort[] RAW_Y = new ushort[MaxPoint];
		public ushort[] CAL_X = new ushort[MaxPoint];
		public ushort[] CAL_Y = new ushort[MaxPoint];
	}
}
