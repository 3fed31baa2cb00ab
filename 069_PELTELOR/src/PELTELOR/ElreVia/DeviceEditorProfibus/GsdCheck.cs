/*
 * Checks a GSD file for conflicting keyword combinations and logs each conflict as a warning
 * through ErrorLog. Check runs the rules only for station type 0, where CheckSlaveDPV1 builds
 * Condition objects and passes them in groups to CheckCondition. In each group, if every main
 * condition holds, each additional condition that also holds is reported. The message joins the
 * main descriptions with " and ", then adds " <--> " and the conflicting condition.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
  class GsdCheck
  {
    ErrorLog errorLog;
    GsdFile gsdFile;

    /// <summary>
    /// A Condition is either boolean, when match is null and value is compared with the property,
    /// or numeric, when match is applied to the property's long value and txt describes the test.
    /// </summary>
    class Condition
    {
      internal String keyword;
      internal bool value;
      Predicate<long> match;
      string txt;

      internal Condition(String keyword, Predicate<long> match, string txt)
      {
        this.keyword = keyword;
        this.match = match;
        this.txt = txt;
      }

      internal Condition(String keyword, bool value)
      {
        this.keyword = keyword;
        this.value = value;
      }

      /// <summary>
      /// Makes a boolean condition on the same keyword with the expected value flipped, e.g.
      /// dpv1_slave = 1 becomes dpv1_slave = 0.
      /// </summary>
      internal Condition Negative { get { return new Condition(keyword, value == false); } }

      /// <summary>
      /// Gives "keyword = 0 " or "keyword = 1 " for a boolean condition, and keyword plus txt, e.g.
      /// "c1_max_data_len &gt; 0", for a numeric one.
      /// </summary>
      internal string Description { 
        get
        {
          if (match == null)
          {
            if (value == false)
              return keyword + " = 0 ";
            else
              return keyword + " = 1 ";
          }
          else
            return keyword + txt;
        } 
      }

      /// <summary>
      /// A keyword missing from the file reads as false or 0, so it fails a "&gt; 0" test and
      /// matches any condition that expects 0.
      /// </summary>
      internal bool Check(GsdFile gsdFile)
      {
        if (match == null)
          return gsdFile.GetBoolProperty(keyword, false) == value;
        long gsdValue = gsdFile.GetLongProperty(keyword, 0);
        return match(gsdValue);
      }
    }

    public GsdCheck(GsdFile gsdFile, ErrorLog errorLog)
    {
      this.gsdFile = gsdFile;
      this.errorLog = errorLog;
    }

    internal void Check()
    {
      // Files of any other station type get no checks and no messages.
      if (gsdFile.StationType == 0)
        CheckSlaveDPV1(gsdFile);
    }

    private void CheckSlaveDPV1(GsdFile gsdFile)
    {
      Condition dpSlave0 = new Condition("dpv1_slave", true);
      

      Condition dpSlaveC1 = new Condition("c1_read_write_supp", true);
      Condition dpDataTypes = new Condition("dpv1_data_types", true);
      Condition dpCfgMode = new Condition("check_cfg_mode", true);
      // Rule one: if the file is not a DPV1 slave, each of these three flags that is set produces
      // one warning.
      Condition[] main = { dpSlave0.Negative };
      Condition[] add = { dpSlaveC1, dpDataTypes, dpCfgMode };
      CheckCondition(main, add); 

      Condition dpSlaveC1LenPos = new Condition("c1_max_data_len", delegate(long value) { return value  > 0; }, " > 0");
      Condition dpResponseTimeout = new Condition("c1_response_timeout", delegate(long value) { return value > 0; }, " > 0");

      Condition dpDiag = new Condition("diagnostic_alarm_supp", true);
      Condition dpProcess = new Condition("process_alarm_supp", true);
      Condition dpPullPlug = new Condition("pull_plug_alarm_supp", true);
      Condition dpStatus = new Condition("status_alarm_supp", true);
      Condition dpUpdate = new Condition("update_alarm_supp", true);
      Condition dpMfrSpec = new Condition("manufacturer_specific_alarm_supp", true);

      // Rule two: a DPV1 slave without C1 read/write support is warned about each C1 length,
      // timeout or alarm-support entry it declares.
      Condition[] main2 = { dpSlave0, dpSlaveC1.Negative };
      Condition[] add2 = { dpSlaveC1, dpSlaveC1LenPos, dpResponseTimeout, dpDiag, dpProcess, dpPullPlug, dpStatus, dpUpdate, dpMfrSpec };
      CheckCondition(main2, add2); 

      Condition dpDiagRequired = new Condition("diagnostic_alarm_required", true);
      Condition dpProcessRequired = new Condition("process_alarm_required", true);
      Condition dpPullPlugRequired = new Condition("pull_plug_alarm_required", true);
      Condition dpStatusRequired = new Condition("status_alarm_required", true);
      Condition dpUpdateRequired = new Condition("update_alarm_required", true);
      Condition dpMfrSpecRequired = new Condition("manufacturer_specific_alarm_required", true);

      // Rules three to eight: for a DPV1 slave with C1 support, an alarm marked required while its
      // support flag is 0 is reported.
      Condition[] main3 = { dpSlave0, dpSlaveC1, dpDiag.Negative };
      Condition[] add3 = { dpDiagRequired };
      CheckCondition(main3, add3); 

      Condition[] main4 = { dpSlave0, dpSlaveC1, dpProcess.Negative };
      Condition[] add4 = { dpProcessRequired };
      CheckCondition(main4, add4);

      Condition[] main5 = { dpSlave0, dpSlaveC1, dpPullPlug.Negative };
      Condition[] add5 = { dpPullPlugRequired };
      CheckCondition(main5, add5);

      Condition[] main6 = { dpSlave0, dpSlaveC1, dpStatus.Negative };
      Condition[] add6 = { dpStatusRequired };
      CheckCondition(main6, add6);

      Condition[] main7 = { dpSlave0, dpSlaveC1, dpUpdate.Negative };
      Condition[] add7 = { dpUpdateRequired };
      CheckCondition(main7, add7);

      Condition[] main8 = { dpSlave0, dpSlaveC1, dpMfrSpec.Negative };
      Condition[] add8 = { dpMfrSpecRequired };
      CheckCondition(main8, add8);
    }

    /// <summary>
    /// Returns at the first main condition that fails, so nothing is logged for that group. For
    /// example, if both main2 conditions hold and c1_max_data_len is 32, the warning reads
    /// "dpv1_slave = 1  and c1_read_write_supp = 0  &lt;--&gt; c1_max_data_len &gt; 0".
    /// </summary>
    private void CheckCondition(Condition[] main, Condition[] additional)
    {
      string txt = string.Empty;
      foreach (Condition c in main)
      {
        if (!c.Check(gsdFile)) return;
        if (!String.IsNullOrEmpty(txt)) 
          txt += " and ";
        txt += c.Description;
      }
      
      
      foreach (Condition c in additional)
      {
        if (c.Check(gsdFile))
        {
          string errTxt = txt + " <--> " + c.Description;
          errorLog.AddError(gsdFile,new GsdException(errTxt));
        }
      }

    }

    private bool Check(Condition c)
    {
      return gsdFile.GetBoolProperty(c.keyword, false) == c.value;
    }
  }
}
