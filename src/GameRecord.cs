/*
 * Saves and loads a record of ten integer IDs and ten strings as XML through XmlSerializer.
 * Loading returns null on any failure, and saving replaces null strings before writing.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;  //導入Xml的命名空間「System.Xml.Serialization」

[Serializable]
public class GameRecord {
    //來記錄玩遊戲的情形
    public int[] ID = new int[10];
    /// <summary>
    /// Before saving, any null entry is replaced with "AA".
    /// </summary>
    public string[] s = new string[10];

    //將讀取到的檔案資料還原成遊戲紀錄
    public static GameRecord LoadRecord(string filePath) {

        System.IO.StreamReader sr = null;
        try {
            sr = new System.IO.StreamReader(filePath);
            XmlSerializer serializer = new XmlSerializer(typeof(GameRecord));
            GameRecord record = serializer.Deserialize(sr) as GameRecord;
            sr.Close();
            return record;
        }
        catch (Exception) {
            if (sr != null)
                sr.Close();
            return null;
        }
    }

    //將遊戲記錄存成檔案
    public static void SaveRecord(GameRecord record, string filePath) {
        System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath);
        XmlSerializer serializer = new XmlSerializer(typeof(GameRecord));
        // This changes the caller's record in place.
        for(int i = 0; i < record.s.Length; i++) {
            if (record.s[i] == null) record.s[i] = "AA";
        }
        serializer.Serialize(sw, record);
        sw.Close();
    }

}
