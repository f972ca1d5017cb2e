/*
 * Holds a flat set of report values in private fields, each reachable through a get/set method
 * pair or a property, and writes them to a file as lines of text. Callers set the values they need
 * and then call SaveReport. A value that was never set keeps its field default, which is null,
 * zero or one of the initializers at the end of the class. SaveReport reads each value back
 * through its accessor and pairs it with a label fetched from ResourceStrings by integer key. It
 * builds the whole text in memory, replaces the target file and logs the path.
 */
using System.IO;
using System.Text;

/// <summary>
/// A mutable container whose accessors store and return values exactly as given, with no range or
/// null checks. A negative count or a null text is therefore kept and later written into the report
/// unchanged.
/// </summary>
internal sealed class TrafficReport
{
  public int GetRevision()
  {
    return revision;
  }

  public void SetRevision(int value)
  {
    revision = value;
  }

  public int GetSequence()
  {
    return sequence;
  }

  public void SetSequence(int value)
  {
    sequence = value;
  }

  public string GetLabel()
  {
    return label;
  }

  public void SetLabel(string value)
  {
    label = value;
  }

  /// <summary>
  /// Title is a property rather than a get/set pair, but it stores and returns its field the same
  /// way and is read by SaveReport like the others.
  /// </summary>
  public string Title
  {
    get
    {
      return title;
    }

    set
    {
      title = value;
    }
  }

  public string GetSubtitle()
  {
    return subtitle;
  }

  public void SetSubtitle(string value)
  {
    subtitle = value;
  }

  public string GetNote()
  {
    return note;
  }

  public void SetNote(string value)
  {
    note = value;
  }

  public string GetOwner()
  {
    return owner;
  }

  public void SetOwner(string value)
  {
    owner = value;
  }

  public string GetRemark()
  {
    return remark;
  }

  public void SetRemark(string value)
  {
    remark = value;
  }

  public string GetCategory()
  {
    return category;
  }

  public void SetCategory(string value)
  {
    category = value;
  }

  public int GetPriority()
  {
    return priority;
  }

  public void SetPriority(int value)
  {
    priority = value;
  }

  public string GetDepartureCode()
  {
    return departureCode;
  }

  public void SetDepartureCode(string value)
  {
    departureCode = value;
  }

  public string GetArrivalCode()
  {
    return arrivalCode;
  }

  public void SetArrivalCode(string value)
  {
    arrivalCode = value;
  }

  public string GetGate()
  {
    return gate;
  }

  public void SetGate(string value)
  {
    gate = value;
  }

  public string GetRouteName()
  {
    return routeName;
  }

  public void SetRouteName(string value)
  {
    routeName = value;
  }

  public string GetRouteCode()
  {
    return routeCode;
  }

  public void SetRouteCode(string value)
  {
    routeCode = value;
  }

  public int GetSeatLimit()
  {
    return seatLimit;
  }

  public void SetSeatLimit(int value)
  {
    seatLimit = value;
  }

  public int GetWeightLimit()
  {
    return weightLimit;
  }

  public void SetWeightLimit(int value)
  {
    weightLimit = value;
  }

  public int GetBaseCount()
  {
    return baseCount;
  }

  public void SetBaseCount(int value)
  {
    baseCount = value;
  }

  public int GetTimeout()
  {
    return timeout;
  }

  public void SetTimeout(int value)
  {
    timeout = value;
  }

  public string AtcId
  {
    get
    {
      return atcId;
    }

    set
    {
      atcId = value;
    }
  }

  public string AtcAirline
  {
    get
    {
      return atcAirline;
    }

    set
    {
      atcAirline = value;
    }
  }

  public string GetFlightNumber()
  {
    return flightNumber;
  }

  public void SetFlightNumber(string value)
  {
    flightNumber = value;
  }

  public int GetBagCount()
  {
    return bagCount;
  }

  public void SetBagCount(int value)
  {
    bagCount = value;
  }

  public string GetTerminal()
  {
    return terminal;
  }

  public void SetTerminal(string value)
  {
    terminal = value;
  }

  public string GetCarrierNote()
  {
    return carrierNote;
  }

  public void SetCarrierNote(string value)
  {
    carrierNote = value;
  }

  public int GetLaneCount()
  {
    return laneCount;
  }

  public void SetLaneCount(int value)
  {
    laneCount = value;
  }

  public int GetDelayMinutes()
  {
    return delayMinutes;
  }

  public void SetDelayMinutes(int value)
  {
    delayMinutes = value;
  }

  public int GetRetryCount()
  {
    return retryCount;
  }

  public void SetRetryCount(int value)
  {
    retryCount = value;
  }

  public string Reference
  {
    get
    {
      return reference;
    }

    set
    {
      reference = value;
    }
  }

  public string GetRegion()
  {
    return region;
  }

  public void SetRegion(string value)
  {
    region = value;
  }

  public string GetAgency()
  {
    return agency;
  }

  public void SetAgency(string value)
  {
    agency = value;
  }

  public string GetStatus()
  {
    return status;
  }

  public void SetStatus(string value)
  {
    status = value;
  }

  public string GetBoardingGroup()
  {
    return boardingGroup;
  }

  public void SetBoardingGroup(string value)
  {
    boardingGroup = value;
  }

  public int GetLoadFactor()
  {
    return loadFactor;
  }

  public void SetLoadFactor(int value)
  {
    loadFactor = value;
  }

  public string GetServiceClass()
  {
    return serviceClass;
  }

  public void SetServiceClass(string value)
  {
    serviceClass = value;
  }

  public string GetNoticeText()
  {
    return noticeText;
  }

  public void SetNoticeText(string value)
  {
    noticeText = value;
  }

  public string GetHandler()
  {
    return handler;
  }

  public void SetHandler(string value)
  {
    handler = value;
  }

  public int GetShiftCount()
  {
    return shiftCount;
  }

  public void SetShiftCount(int value)
  {
    shiftCount = value;
  }

  public string GetComment()
  {
    return comment;
  }

  public void SetComment(string value)
  {
    comment = value;
  }

  public double GetWeight()
  {
    return weight;
  }

  public void SetWeight(double value)
  {
    weight = value;
  }

  public string Memo
  {
    get
    {
      return memo;
    }

    set
    {
      memo = value;
    }
  }

  public string Tag
  {
    get
    {
      return tag;
    }

    set
    {
      tag = value;
    }
  }

  public int GetVersionCode()
  {
    return versionCode;
  }

  public void SetVersionCode(int value)
  {
    versionCode = value;
  }

  public int GetIssueCount()
  {
    return issueCount;
  }

  public void SetIssueCount(int value)
  {
    issueCount = value;
  }

  public string Source
  {
    get
    {
      return source;
    }

    set
    {
      source = value;
    }
  }

  /// <summary>
  /// The order of the AppendLine calls below is the order of lines in the written file. Exceptions
  /// from the File calls, such as an invalid path or denied access, are not caught here and reach
  /// the caller.
  /// </summary>
  public void SaveReport(string path)
  {
    // The existing file is deleted before the text is built. If a later step throws before
    // WriteAllText runs, the old report is gone and no new one exists. WriteAllText would
    // overwrite the file on its own.
    if (File.Exists(path))
    {
      File.Delete(path);
    }

    // The constructor argument becomes the first text in the buffer. The bare AppendLine() below
    // ends that first line, and the later bare calls insert blank lines between groups.
    StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-489477488));

    stringBuilder.AppendLine();

    // Numbers are interpolated with their default ToString. On a fresh instance, revision 1 and
    // sequence 0 print as "1" and "0" directly after their labels.
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477504)}{GetRevision()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476747)}{GetSequence()}");

    stringBuilder.AppendLine();
    stringBuilder.AppendLine(ResourceStrings.GetString(-489476762));

    // The text for key -489476785 is appended after this value and after most string values up to
    // the carrier note line; numeric values get no such trailer. A null label prints as nothing
    // between the two resource texts, because interpolation turns null into an empty string.
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476780)}{GetLabel()}{ResourceStrings.GetString(-489476785)}");

    stringBuilder.AppendLine();
    stringBuilder.AppendLine(ResourceStrings.GetString(-489476819));

    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476838)}{Title}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476663)}{GetSubtitle()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476677)}{GetNote()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476691)}{GetOwner()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476705)}{GetRemark()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476993)}{GetCategory()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477013)}{GetPriority()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477052)}{GetDepartureCode()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477060)}{GetArrivalCode()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477076)}{GetGate()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489477095)}{GetRouteName()}{ResourceStrings.GetString(-489476785)}");
    // Route code is a string, but unlike route name on the line above, it gets no trailer text.
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476875)}{GetRouteCode()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476895)}{GetSeatLimit()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476923)}{GetWeightLimit()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476943)}{GetBaseCount()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476948)}{GetTimeout()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476987)}{AtcId}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476236)}{AtcAirline}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476256)}{GetFlightNumber()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476282)}{GetBagCount()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476297)}{GetTerminal()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476307)}{GetCarrierNote()}{ResourceStrings.GetString(-489476785)}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476349)}{GetLaneCount()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476101)}{GetDelayMinutes()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476137)}{GetRetryCount()}");
    // From the reference line onward, string values are written without the trailer text, so each
    // of these lines ends with the value itself.
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476149)}{Reference}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476162)}{GetRegion()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476181)}{GetAgency()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476217)}{GetStatus()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476492)}{GetBoardingGroup()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476508)}{Memo}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476520)}{Tag}");

    // This resource text is written alone on its own line, with no value, between two groups of
    // fields.
    stringBuilder.AppendLine(ResourceStrings.GetString(-489476559));

    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476588)}{GetVersionCode()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476595)}{Source}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476355)}{GetLoadFactor()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476374)}{GetIssueCount()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476399)}{GetServiceClass()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476405)}{GetNoticeText()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476443)}{GetHandler()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476462)}{GetShiftCount()}");
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489476475)}{GetComment()}");
    // Weight is a double, so its text follows the current culture. For example, 477.5 prints with
    // a point or a comma depending on the machine, while the default 477 prints as "477".
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479814)}{GetWeight()}");
    // The carrier note is written a second time here under a different label, so it appears twice
    // in the file.
    stringBuilder.AppendLine($"{ResourceStrings.GetString(-489479850)}{GetCarrierNote()}");

    // The file, removed above, is created again, and the whole buffer is written in a single call.
    File.WriteAllText(path, stringBuilder.ToString());

    // The log call runs only after the write returns, so a failed write throws before anything is
    // logged. The message is a resource text followed directly by the path.
    Logger.Log(ResourceStrings.GetString(-489446895) + path, AppContext.Current2.IsSteamInstall(), false);
  }

  /// <summary>
  /// Fields without an initializer start as null for strings and 0 for ints. Unless a setter is
  /// called first, they print as empty text or "0".
  /// </summary>
  private int sequence;

  private string label;

  private string title;

  private string note;

  private string remark;

  private string category;

  private string departureCode;

  private string arrivalCode;

  private string gate;

  private string atcId;

  private string atcAirline;

  private string flightNumber;

  private int bagCount;

  private string carrierNote;

  private int delayMinutes;

  private int retryCount;

  private string reference;

  private string region;

  private string agency;

  private string status;

  private string boardingGroup;

  private int loadFactor;

  private string serviceClass;

  private string comment;

  private int issueCount;

  /// <summary>
  /// Fields from here on have initial values that a fresh instance reports. For example,
  /// GetPriority returns 2 and GetSeatLimit returns 39000 until they are changed.
  /// </summary>
  private int revision = 1;

  private string subtitle = string.Empty;

  private string owner = string.Empty;

  private int priority = 2;

  /// <summary>
  /// Initializers that call ResourceStrings run each time an instance is constructed. Every new
  /// report therefore fetches these default texts again.
  /// </summary>
  private string routeName = ResourceStrings.GetString(-489480309);

  private string routeCode = ResourceStrings.GetString(-489480607);

  private int seatLimit = 39000;

  private int weightLimit = 3500;

  private int baseCount = 7;

  private int timeout = 5300;

  private string terminal = ResourceStrings.GetString(-489480639);

  private int laneCount = 1;

  private string noticeText = ResourceStrings.GetString(-489480689);

  private string handler = ResourceStrings.GetString(-489480462);

  private int shiftCount = 1;

  private double weight = 477d;

  private string memo = ResourceStrings.GetString(-489480316);

  private string tag = ResourceStrings.GetString(-489480474);

  private int versionCode = 2;

  private string source = ResourceStrings.GetString(-489480469);
}
