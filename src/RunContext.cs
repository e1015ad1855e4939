using System;
using UnityEngine;

/// <summary>
/// Передаёт параметры выбранного персонажа из экрана выбора в игровую сцену.
/// Живёт только за один запуск — не сериализуется.
/// </summary>
public static class RunContext
{
    /// <summary>
    /// Static fields keep values for the whole app session; the selection screen must set them
    /// before the run scene reads them.
    /// </summary>
    public static string CharacterId   = "";
    public static int    FaceSlotLimit = 0;
    public static int    StartingDays  = 0;
    public static string[] RecommendedFaceTypes = Array.Empty<string>();
    public static int SeniorDieIndex = 0;

    // ── Стартовые грани ──────────────────────────────────────────────────
    public static CharacterConfig.StartingFace[] StartingFaces = Array.Empty<CharacterConfig.StartingFace>();
    public static CharacterConfig.FaceType[]     HandDiceTypes = Array.Empty<CharacterConfig.FaceType>();
}

/// <summary>
/// Сохраняет разблокированных персонажей и память (валюта между запусками).
/// </summary>
public static class CharacterSave
{
    /// <summary>
    /// A missing key or any stored value other than 1 counts as locked.
    /// </summary>
    public static bool IsUnlocked(string id) =>
        PlayerPrefs.GetInt("char_unlocked_" + id, 0) == 1;

    public static void Unlock(string id)
    {
        PlayerPrefs.SetInt("char_unlocked_" + id, 1);
        // Saving at once keeps the unlock even if the app stops without a clean exit.
        PlayerPrefs.Save();
    }

    public static string LastSelectedId
    {
        get => PlayerPrefs.GetString("char_last_selected", "");
        set { PlayerPrefs.SetString("char_last_selected", value); PlayerPrefs.Save(); }
    }

    // ── Память (валюта между запусками) ───────────────────────────────────
    public static int Memories
    {
        get => PlayerPrefs.GetInt("memories", 0);
        // Negative values clamp to zero, so setting -5 stores 0.
        set { PlayerPrefs.SetInt("memories", Mathf.Max(0, value)); PlayerPrefs.Save(); }
    }
}
