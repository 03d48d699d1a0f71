/*
 * Decides once per login whether the daily present is available and whether its claim slot is
 * open, keeping both as static flags backed by PlayerPrefs. LoadDailyPresentStatus compares the
 * boot time from Native with the time saved under BootServerTime. When the new day, month or year
 * is greater than the saved one, it saves the new time and reopens the slot. SetDailyPresentFlag
 * closes or reopens the slot and saves at once, so the state survives a restart until a later load
 * reopens it.
 */
using System;
using System.Globalization;
using UnityEngine;

/**
 * デイリープレゼント関連の処理をまとめたクラス
 */
public static class DailyPresent
{
    // 起動時にアクセスしているサーバ時刻(あるいはローカルの時刻) を保持したデータキー
    static readonly string BOOT_SERVER_TIME = "BootServerTime";
    // デイリープレゼントを取得可能か判断するためのスロットを格納したデータキー
    static readonly string DAILY_PRESENT_SLOT = "DailyPresent";
    // 初回デイリープレゼントチュートリアルの実行判定処理で使用するフラグのスロットを格納したデータキー
    static readonly string DAILY_PRESENT_FIRST = "DailyPresentFirst";
	////////////////////////////////////
	/// プロパティ
	////////////////////////////////////
	private static bool sIsDailyPresentSlot;
	/// <summary>
	/// Written only by LoadDailyPresentStatus; on a boot with a saved time that is not newer, it
	/// keeps whatever value it already held.
	/// </summary>
	private static bool sIsDairyPresentEnable;

	////////////////////////////////////
	/// メソッド
	////////////////////////////////////

	/**
	* ログイン時のデイリープレゼント判定処理
	*/
	public static void LoadDailyPresentStatus()
	{
		// A missing key reads as 1, so the slot is open on first run.
		sIsDailyPresentSlot = PlayerPrefs.GetInt(DAILY_PRESENT_SLOT, 1) == 1;

		// サーバ時間を取得する
		DateTime boot_time = Native.GetApplicationBootTime();

		// サーバ時間が取得できなかった場合
		if (boot_time == DateTime.MinValue) 
		{
			// ネイティブ時間が取得できているか
			if (Native.IsNativeTimeReceived())
			{
                sIsDairyPresentEnable = true;
			} 
			else 
			{
                sIsDairyPresentEnable = false;
			}
		}
		// サーバー時間が取得できた場合
		else 
		{
            // 起動時に取得したサーバ時刻を取得
            string date_str = PlayerPrefs.GetString(BOOT_SERVER_TIME, string.Empty);
            // An empty string means no boot time has been stored yet. Otherwise the saved time is
            // parsed and compared field by field: saved 31 Jan and boot 1 Feb give Day 1 > 31
            // false but Month 2 > 1 true, so the present is enabled. A later boot on the same day
            // passes none of the three tests.
            if (date_str.Equals(string.Empty))
            {
                 // Not Initialized
                 sIsDairyPresentEnable = true;
                 // 起動時のサーバ時刻を保存
                 PlayerPrefs.SetString(BOOT_SERVER_TIME, boot_time.ToString(CultureInfo.InvariantCulture));
                 // デイリープレゼントフラグリセット
                 PlayerPrefs.SetInt(DAILY_PRESENT_SLOT, 1);
                 // DailyPresentReset
                 sIsDailyPresentSlot = true;
            }
			else 
			{
                // 保存した時刻の日付を格納しておくprev_boot_time
				DateTime prev_boot_time = DateTime.Parse(date_str, CultureInfo.InvariantCulture);

                // 起動時(最新のサーバ時刻)とprev_boot_timeの"日"の要素を比較
				if (boot_time.Day > prev_boot_time.Day ||
					boot_time.Month > prev_boot_time.Month ||
					boot_time.Year > prev_boot_time.Year) 
				{
					// デイリープレゼントが使える場合
					sIsDairyPresentEnable = true;
					// サーバ時刻保存
                    PlayerPrefs.SetString(BOOT_SERVER_TIME, boot_time.ToString(CultureInfo.InvariantCulture));
					// デイリーフラグリセット
                    PlayerPrefs.SetInt(DAILY_PRESENT_SLOT, 1);
                    sIsDailyPresentSlot = true;
				}
			}
		}
        // CSに保存されている情報を更新を保存
        PlayerPrefs.Save();
	}

	/**
	* デイリーフラグゲッター
	* @return true:使う false:使わない
	*/
	public static bool GetDailyPresentFlag()
	{
		return sIsDailyPresentSlot;
	}

	/**
	* デイリープレゼント日付判定ゲッター
	* 日付判定
	* @return true: ログインした日付が変わっている false: ログインした日付が変わっていない
	*/
	public static bool GetIsDairyPresentEnable()
	{
		//ログイン処理時にサーバ時間が取得できていれば日付はすでにセットされているため判定可能
		return sIsDairyPresentEnable;
	}

	/**
	* デイリーフラグセッター
	* @param flag アイテム取得後も引き続き取得ボタンを使えるようにするかの判定 
	*/
	public static void SetDailyPresentFlag(bool flag)
	{
        // Writes 1 or 0 and saves immediately; LoadDailyPresentStatus reads this value back at
        // startup.
        sIsDailyPresentSlot = flag;
        PlayerPrefs.SetInt(DAILY_PRESENT_SLOT, sIsDailyPresentSlot ? 1 : 0);
        PlayerPrefs.Save();
	}

}
