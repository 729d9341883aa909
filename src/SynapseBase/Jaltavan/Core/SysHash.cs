/*
 * Builds a hardware profile of the machine by querying WMI for CPU, BIOS, disk, baseboard, video
 * controller and network adapter properties and writing them into an XML document. It then
 * compresses the document's UTF-8 text and stores the Base64 of the compressed bytes in the
 * configuration under "Synapse_CompIndexHash". MakeHash runs this work on a separate
 * lowest-priority thread and returns at once, so the parameter is set only some time after the
 * call. Every exception during collection or storage is swallowed, so a failure is never reported
 * to the caller.
 */
using System;
using System.Text;
using System.Xml;
using Jaltavan.Util;
using System.Threading;
using System.Management;
namespace Jaltavan.Core {
  /// <summary>
  /// This class assigns an ID for each computer.
  /// </summary>
  public class SysHash {
    /// <summary>
    /// Generates an ID for the computer in a background thread.
    /// </summary>
    public void MakeHash(){
      // IsBackground is left at its default of false, so the process does not exit until the WMI
      // queries and the config write have finished.
      Thread t = new Thread(CalcHash);
      t.Priority = ThreadPriority.Lowest;
      t.Start();
    }
    /// <summary>
    /// Calculates the ID of the computer and stores it in the configuration.
    /// </summary>
    private void CalcHash(){
      try {
        XmlDocument xIn = ComputerId();
        // Encoding.UTF8 keeps non-ASCII hardware names intact before compression.
        byte[] b = Compressor.Compress(Encoding.UTF8.GetBytes(xIn.OuterXml));
        byte[] bRes = Compressor.Decompress(b);
        // The stored value is the Base64 text of the compressed bytes, not of the XML itself.
        string cHash = Convert.ToBase64String(b);
        ConfigManager.SetParam("Synapse_CompIndexHash", cHash);
      } catch {
      }
    }

    /// <summary>
    /// Returns wmiProperty from the first instance whose wmiMustBeTrue property reads "True", or ""
    /// if there is none. An exception from reading wmiProperty is swallowed and the loop moves on
    /// to the next instance. Reading the filter property sits outside the try, so an exception
    /// there ends the whole run through CalcHash's catch.
    /// </summary>
    private string identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue){
      string result = "";

      ManagementClass mc = new ManagementClass(wmiClass);
      ManagementObjectCollection moc = mc.GetInstances();
      foreach (ManagementObject mo in moc){
        if (mo[wmiMustBeTrue].ToString() == "True" && result == ""){
          //only return the value from the first matching instance
          try {
            result = mo[wmiProperty].ToString();
            break;
          } catch {
          }
        }
      }
      return result;
    }
    /// <summary>
    /// Computes a position-weighted sum of character codes, then pads it with zeros and cuts it to
    /// 8 characters. For "ab" the sum is 97*1 + 98*2 = 293, giving "29300000". The int sum wraps
    /// silently on overflow, and a negative sum keeps its '-' sign inside the 8 characters.
    /// </summary>
    private string pack(string text){
      string res;
      int sum = 0;
      int mul = 0;
      foreach (char c in text) {
        mul++;
        sum += c * mul;
      }
      res = sum.ToString() + "00000000";
      return res.Substring(0, 8);
    }

    /// <summary>
    /// Returns wmiProperty from the first instance where it is non-null, or "" when no instance has
    /// it. Exceptions from GetInstances are not caught here.
    /// </summary>
    private string identifier(string wmiClass, string wmiProperty){
      string result = "";

      ManagementClass mc = new ManagementClass(wmiClass);
      ManagementObjectCollection moc = mc.GetInstances();
      foreach (ManagementObject mo in moc){
        if (result == ""){
          try {
            if (mo[wmiProperty] != null) {
              result = mo[wmiProperty].ToString();
              break;
            }
          } catch {
          }
        }
      }
      return result;
    }

    private XmlDocument ComputerId(){
      XMLProducer xout = new XMLProducer("Olla", typeof(SysHash), false);

      string cpuid = identifier("Win32_Processor", "ProcessorId");
      string cpun = identifier("Win32_Processor", "Name");
      string cpum = identifier("Win32_Processor", "Manufacturer");
      string cpuf = identifier("Win32_Processor", "MaxClockSpeed");

      string biosid = identifier("Win32_BIOS", "IdentificationCode");
      string biosm = identifier("Win32_BIOS", "Manufacturer");
      string bioss = identifier("Win32_BIOS", "SerialNumber");

      string hddn = identifier("Win32_DiskDrive", "Model");
      string hddm = identifier("Win32_DiskDrive", "Manufacturer");
      string hdds = identifier("Win32_DiskDrive", "Signature");
      string hdst = identifier("Win32_DiskDrive", "Size");

      string mobsid = identifier("Win32_BaseBoard", "SerialNumber");
      string mobm = identifier("Win32_BaseBoard", "Manufacturer");
      string mobn = identifier("Win32_BaseBoard", "Name");

      string gpup = identifier("Win32_VideoController", "VideoProcessor");
      string gpun = identifier("Win32_VideoController", "Name");

      // The MAC comes from the first IP-enabled Win32_NetworkAdapterConfiguration, while the speed
      // comes from the first Win32_NetworkAdapter with a non-null Speed. These two lookups are
      // independent.
      string macaddr = identifier("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled");
      string macspeed = identifier("Win32_NetworkAdapter", "Speed");

      string compId = pack("olla");

      xout.WriteStartElement("Computer");
        xout.WriteAttributeString("hash", compId);
        // DateTime.ToString uses the current culture's format. The timestamp also makes the XML,
        // and so the stored value, differ on every run, even on the same hardware.
        xout.WriteAttributeString("time", DateTime.UtcNow.ToString());

        xout.WriteStartElement("CPU");
        xout.WriteElementString("ID", cpuid);
        xout.WriteElementString("Name", cpun);
        xout.WriteElementString("Man", cpum);
        xout.WriteElementString("Freq", cpuf);
        xout.WriteEndElement();

        xout.WriteStartElement("BIOS");
        xout.WriteElementString("ID", biosid);
        xout.WriteElementString("Man", biosm);
        xout.WriteElementString("Serial", bioss);
        xout.WriteEndElement();

        xout.WriteStartElement("HDD");
        xout.WriteElementString("Model", hddn);
        xout.WriteElementString("Man", hddm);
        xout.WriteElementString("Signature", hdds);
        xout.WriteElementString("Size", hdst);
        xout.WriteEndElement();

        xout.WriteStartElement("MOBO");
        xout.WriteElementString("ID", mobsid);
        xout.WriteElementString("Man", biosm);
        xout.WriteElementString("Name", mobn);
        xout.WriteEndElement();

        xout.WriteStartElement("GPU");
        xout.WriteElementString("Processor", gpup);
        xout.WriteElementString("Name", gpun);
        xout.WriteEndElement();

        xout.WriteStartElement("Network");
        xout.WriteElementString("MAC", macaddr);
        xout.WriteElementString("Speed", macspeed);
        xout.WriteEndElement();

      xout.WriteEndElement();
      // Close hands back the finished document that CalcHash serializes.
      return xout.Close();
    }
  }
}
