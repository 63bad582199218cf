/*
 * Models a weekly program as seven day strings plus an optional Time_prg value, with JSON names
 * matching the property names for Newtonsoft serialization. GetDay and SetDay map indices 0 to 6
 * onto the day properties. GetMin, GetMax and SetTemp loop over all seven days through them,
 * splitting each string with Split(2) and parsing the pieces as integers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElveMex
{
  public class Prog
  {
    /// <summary>
    /// Nullable, so the parameterless constructor leaves it null.
    /// </summary>
    [JsonProperty("Time_prg")]
    public int? Time_prg { get; set; }

    [JsonProperty("DayPrg_0")]
    public string DayPrg_0 { get; set; }

    [JsonProperty("DayPrg_1")]
    public string DayPrg_1 { get; set; }

    [JsonProperty("DayPrg_2")]
    public string DayPrg_2 { get; set; }

    [JsonProperty("DayPrg_3")]
    public string DayPrg_3 { get; set; }

    [JsonProperty("DayPrg_4")]
    public string DayPrg_4 { get; set; }

    [JsonProperty("DayPrg_5")]
    public string DayPrg_5 { get; set; }

    [JsonProperty("DayPrg_6")]
    public string DayPrg_6 { get; set; }
    /// <summary>
    /// Gathers every parsed piece from all seven days into a set and returns the smallest. Days
    /// that are null, empty or of odd length are skipped.
    /// </summary>
    public int GetMin()
    {
      HashSet<int> hash = new HashSet<int>();
      for (int i = 0; i < 7; i++)
      {
        string day = GetDay(i);
        if (!String.IsNullOrEmpty(day) && day.Length % 2 == 0)
        {
          List<string> Day = day.Split(2);
          for (int j = 0; j < Day.Count; j++)
            hash.Add(Int32.Parse(Day[j]));
        }
      }

      // With no pieces gathered the result is 0. For pieces 18, 20 and 65 it is 18.
      return (hash.Count > 0) ? hash.Min() : 0;
    }

    public int GetMax()
    {
      HashSet<int> hash = new HashSet<int>();
      for (int i = 0; i < 7; i++)
      {
        string day = GetDay(i);
        if (!String.IsNullOrEmpty(day) && day.Length % 2 == 0)
        {
          List<string> Day = day.Split(2);
          for (int j = 0; j < Day.Count; j++)
            hash.Add(Int32.Parse(Day[j]));
        }
      }

      // With no pieces gathered the result is 65, the same digits the parameterless constructor
      // repeats.
      return (hash.Count > 0) ? hash.Max() : 65;
    }

    /// <summary>
    /// Replaces every piece equal to val with T formatted as "00". For example, T = 21.6 and val =
    /// 18 turn each 18 into 22.
    /// </summary>
    public void SetTemp(double T, int val)
    {
      for (int i = 0; i < 7; i++)
      {
        List<string> Day = GetDay(i).Split(2);
        for (int j = 0; j < Day.Count; j++)
        {
          if (Int32.Parse(Day[j]) == val)
            Day[j] = T.ToString("00");
        }
        // Pieces are joined with no separator and written back through SetDay, even for days with
        // no match.
        SetDay(i, String.Join("", Day.ToArray()));
      }
    }

    public string GetDay(int i)
    {
      switch (i)
      {
        case 0:
          return DayPrg_0;
        case 1:
          return DayPrg_1;
        case 2:
          return DayPrg_2;
        case 3:
          return DayPrg_3;
        case 4:
          return DayPrg_4;
        case 5:
          return DayPrg_5;
        case 6:
          return DayPrg_6;
      }
      // Any index outside 0 to 6 reaches this throw, and so does SetDay.
      throw new Exception("Undefined day");
    }

    public void SetDay(int i, string day)
    {
      switch (i)
      {
        case 0:
          DayPrg_0 = day;
          return;
        case 1:
          DayPrg_1 = day;
          return;
        case 2:
          DayPrg_2 = day;
          return;
        case 3:
          DayPrg_3 = day;
          return;
        case 4:
          DayPrg_4 = day;
          return;
        case 5:
          DayPrg_5 = day;
          return;
        case 6:
          DayPrg_6 = day;
          return;
      }
      throw new Exception("Undefined day");
    }
    private string[] week = new string[7];
    public Prog()
    {
      DayPrg_0 = "656565656565656565656565656565656565656565656565";
      DayPrg_1 = "656565656565656565656565656565656565656565656565";
      DayPrg_2 = "656565656565656565656565656565656565656565656565";
      DayPrg_3 = "656565656565656565656565656565656565656565656565";
      DayPrg_4 = "656565656565656565656565656565656565656565656565";
      DayPrg_5 = "656565656565656565656565656565656565656565656565";
      DayPrg_6 = "656565656565656565656565656565656565656565656565";

    }
    /// <summary>
    /// arr needs at least seven entries; entries 0 to 6 become DayPrg_0 to DayPrg_6.
    /// </summary>
    public Prog(string[] arr, int Time_prg)
    {
      DayPrg_0 = arr[0];
      DayPrg_1 = arr[1];
      DayPrg_2 = arr[2];
      DayPrg_3 = arr[3];
      DayPrg_4 = arr[4];
      DayPrg_5 = arr[5];
      DayPrg_6 = arr[6];
      this.Time_prg = Time_prg;
    }
  }
}
