/*
 * Reads and writes a per-machine licence file that records which licence types and modules are
 * granted and when each licence expires. Every stored character is shifted up 169 code points by
 * EncodeChar and back down by DecodeChar. CreateEnhancedLicenceFile writes one line in fixed
 * order: a "1" marker, today's date, the processor ID, licence flags, module flags, then expiry
 * dates interleaved across licence slots. ReadLicenceFile must run before ReadEnhancedLicenceFile
 * or ReadOldLicenceFile, because it loads the shared LicenceLine they parse. A first character
 * other than "1" selects the older layout.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace SE_Security
{
    public class Core
    {
        private const string TITLE = "SE Licence Manager";
        /// <summary>
        /// Path used both for writing and for reading; empty until the caller sets LicenceFilePath.
        /// </summary>
        private string m_LicenceFile;
        /// <summary>
        /// Six characters as read from the file; ReadOldLicenceFile reformats it with slashes,
        /// ReadEnhancedLicenceFile leaves it without.
        /// </summary>
        private string m_CreationDate;
        private string m_ProcessorID;
        private string m_ExpiryDate;
        private bool m_IsOldLicenceFile;
        /// <summary>
        /// Licence slots run 1 to 14 and module slots 1 to 19, more than the enum names. The file
        /// layout reserves every slot, so changing these constants changes the offsets in both
        /// writer and reader.
        /// </summary>
        private const int MAX_NO_OF_MANAGED_LICENCES = 14;
        private const int MAX_NO_OF_MANAGED_MODULES = 19;
        private StreamReader sr;
        /// <summary>
        /// First line of the licence file, set by ReadLicenceFile and parsed by the two
        /// format-specific readers.
        /// </summary>
        private string LicenceLine;
        /// <summary>
        /// Indexed by LicenceType value, 1 to 14; index 0 is unused. Each entry is a six-character
        /// day, month, year string or "" when that licence is not granted.
        /// </summary>
        public string[] LicenceExpiryDate;
        /// <summary>
        /// Indexed by SEModuleType value, 1 to 19; 1 means granted and any other value means not
        /// granted.
        /// </summary>
        public int[] LicensedSEModule;
        /// <summary>
        /// Per-licence granted flags, filled only by ReadEnhancedLicenceFile and used there to
        /// blank expiry dates of ungranted licences.
        /// </summary>
        private int[] Licence;
        public enum LicenceType
        {
            None = 0,
            SchemeEngineer = 1,
            NDR = 2,
            CVI = 3,
            FNS = 4,
            SCRIMSite = 5,
            VCS = 6,
            VSS = 7
        }
        public enum SEModuleType
        {
            None = 0,
            NetworkLoads = 1,
            RCICalculation = 2,
            UDVControl = 3,
            AssetValuation = 4,
            ConditionProjection = 5,
            DerivedAttributes = 6,
            GIS = 7,
            Reports = 8,
            SCRIMPolicy = 9,
            ValueMgmt = 10,
            WLC = 11
        }
        public string LicenceFilePath
        {
            get
            {
                return this.m_LicenceFile;
            }
            set
            {
                this.m_LicenceFile = value;
            }
        }
        public bool IsOldLicenceFile
        {
            get
            {
                return this.m_IsOldLicenceFile;
            }
        }
        public string ProcessorID
        {
            get
            {
                return this.m_ProcessorID;
            }
        }
        public string CreationDate
        {
            get
            {
                return this.m_CreationDate;
            }
        }
        /// <summary>
        /// Turns the stored six-character string into "dd/MM/yy" form and parses it with the
        /// current culture, so a stored "ddMMyy" becomes "dd/MM/yy". An empty entry yields the
        /// default DateTime value rather than throwing.
        /// </summary>
        public DateTime GetLicenceExpiryDate(Core.LicenceType LicenceType)
        {
            DateTime GetLicenceExpiryDate;
            if (Operators.CompareString(this.LicenceExpiryDate[(int)LicenceType], "", false) != 0)
            {
                GetLicenceExpiryDate = Conversions.ToDate(Strings.Left(this.LicenceExpiryDate[(int)LicenceType], 2) + "/" + Strings.Mid(this.LicenceExpiryDate[(int)LicenceType], 3, 2) + "/" + Strings.Right(this.LicenceExpiryDate[(int)LicenceType], 2));
            }
            else
            {
                GetLicenceExpiryDate = new DateTime();
            }
            return GetLicenceExpiryDate;
        }
        /// <summary>
        /// Formats with the culture's short date, then keeps characters 1–2, 4–5 and the last two.
        /// For a "dd/MM/yyyy" layout that gives "ddMMyy", the form GetLicenceExpiryDate and the
        /// file writer expect.
        /// </summary>
        public void SetLicenceExpiryDate(DateTime ExpiryDate, Core.LicenceType LicenceType)
        {
            string ExpiryDateString = Strings.Format(ExpiryDate, "short date");
            ExpiryDateString = Strings.Left(ExpiryDateString, 2) + Strings.Mid(ExpiryDateString, 4, 2) + Strings.Right(ExpiryDateString, 2);
            this.LicenceExpiryDate[(int)LicenceType] = ExpiryDateString;
        }
        /// <summary>
        /// Only the exact value 1 counts as licensed; any other stored number returns false.
        /// </summary>
        public bool HaveSEModuleLicence(Core.SEModuleType ModuleType)
        {
            bool HaveSEModuleLicence;
            if (this.LicensedSEModule[(int)ModuleType] == 1)
            {
                HaveSEModuleLicence = true;
            }
            else
            {
                HaveSEModuleLicence = false;
            }
            return HaveSEModuleLicence;
        }
        public void GrantSEModuleLicence(Core.SEModuleType ModuleType, bool GrantLicence)
        {
            if (GrantLicence)
            {
                this.LicensedSEModule[(int)ModuleType] = 1;
            }
            else
            {
                this.LicensedSEModule[(int)ModuleType] = 0;
            }
        }
        /// <summary>
        /// Writes one unbroken line with no newline. Exceptions from writing, from the processor ID
        /// or from short strings propagate; the method returns true only when it reaches the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public bool CreateEnhancedLicenceFile()
        {
            bool CreateEnhancedLicenceFile;
            string Code = "";
            int i = 0;
            string CharVal;
            string SEModuleVal;
            StreamWriter sw;
            string NowDate;
            string FlagOn;
            string FlagOff;
            try
            {
                // Deleting first discards any previous file; failures such as a missing file are
                // swallowed so writing still proceeds.
                FileSystem.Kill(this.m_LicenceFile);
            }
            catch (Exception ex3)
            {
                ProjectData.SetProjectError(ex3);
                ProjectData.ClearProjectError();
            }
            sw = new StreamWriter(this.m_LicenceFile);
            NowDate = Strings.Format(DateAndTime.Now.Date, "short date");
            // Same culture-based reduction as SetLicenceExpiryDate, giving six date characters
            // written at positions 1–6.
            NowDate = Strings.Left(NowDate, 2) + Strings.Mid(NowDate, 4, 2) + Strings.Right(NowDate, 2);
            // An unencoded "1" at position 0 is what ReadLicenceFile uses to recognise this
            // enhanced layout.
            Code = "1";
            sw.Write(Code);
            int num = NowDate.Length - 1;
            i = 0;
            while (i <= num)
            {
                Code = this.EncodeChar(NowDate.Substring(i, 1));
                sw.Write(Code);
                i++;
            }
            // Exactly 16 characters of the ID are written at positions 7–22, so the ID must have
            // at least 16 characters or Substring throws.
            this.m_ProcessorID = this.GetProcessorID();
            i = 0;
            do
            {
                Code = this.EncodeChar(this.m_ProcessorID.Substring(i, 1));
                sw.Write(Code);
                i++;
            }
            while (i <= 15);
            FlagOn = this.EncodeChar("1");
            FlagOff = this.EncodeChar("0");
            // Licence flags for slots 1–7 go to positions 23–29; a slot counts as granted whenever
            // its expiry string is non-empty.
            bool flag = Operators.CompareString(this.LicenceExpiryDate[1], "", false) != 0;
            if (flag)
            {
                sw.Write(FlagOn);
            }
            else
            {
                sw.Write(FlagOff);
            }
            flag = (Operators.CompareString(this.LicenceExpiryDate[2], "", false) != 0);
            if (flag)
            {
                sw.Write(FlagOn);
            }
            else
            {
                sw.Write(FlagOff);
            }
            flag = (Operators.CompareString(this.LicenceExpiryDate[3], "", false) != 0);
            if (flag)
            {
                sw.Write(FlagOn);
            }
            else
            {
                sw.Write(FlagOff);
            }
            flag = (Operators.CompareString(this.LicenceExpiryDate[4], "", false) != 0);
            if (flag)
            {
                sw.Write(FlagOn);
            }
            else
            {
                sw.Write(FlagOff);
            }
            flag = (Operators.CompareString(this.LicenceExpiryDate[5], "", false) != 0);
            if (flag)
            {
                sw.Write(FlagOn);
            }
            else
            {
                sw.Write(FlagOff);
            }
            flag = (Operators.CompareString(this.LicenceExpiryDate[6], "", false) != 0);
            if (flag)
            {
                sw.Write(FlagOn);
            }
            else
            {
                sw.Write(FlagOff);
            }
            flag = (Operators.CompareString(this.LicenceExpiryDate[7], "", false) != 0);
            if (flag)
            {
                sw.Write(FlagOn);
            }
            else
            {
                sw.Write(FlagOff);
            }
            // Eight further off flags fill positions 30–37, so slots 8–14 are always written as
            // not granted.
            i = 1;
            do
            {
                sw.Write(FlagOff);
                i++;
            }
            while (i <= 8);
            // The encoded first date character lands at position 38; ReadEnhancedLicenceFile
            // starts module flags after it.
            CharVal = Strings.Mid(NowDate, 1, 1);
            CharVal = this.EncodeChar(CharVal);
            sw.Write(CharVal);
            i = 1;
            // Module flags for slots 1–19 occupy positions 39–57, each written as the encoded
            // digit of the stored int.
            do
            {
                SEModuleVal = this.EncodeChar(Conversions.ToString(this.LicensedSEModule[i]));
                sw.Write(SEModuleVal);
                i++;
            }
            while (i <= MAX_NO_OF_MANAGED_MODULES);
            VBMath.Randomize();
            int i2 = 1;
            // Expiry dates are interleaved: for each character position 1–6, one character from
            // every licence slot 1–14 is written. Licence j's character k sits at 58 + (k−1)·14 +
            // (j−1); licence 3's second character is at 74. Set expiry strings need six
            // characters, because Mid past the end gives "" and EncodeChar of "" fails.
            do
            {
                int i3 = 1;
                do
                {
                    flag = (Operators.CompareString(this.LicenceExpiryDate[i3], "", false) == 0);
                    if (flag)
                    {
                        // Slots without a date get a random filler: Int(50·Rnd()+1) is 1–50, so
                        // the character code before encoding is 230–279.
                        CharVal = Conversions.ToString(Strings.ChrW(checked((int)Math.Round((double)Conversion.Int(50f * VBMath.Rnd() + 1f)) + 60 + 169)));
                    }
                    else
                    {
                        CharVal = Strings.Mid(this.LicenceExpiryDate[i3], i2, 1);
                    }
                    CharVal = this.EncodeChar(CharVal);
                    sw.Write(CharVal);
                    i3++;
                }
                while (i3 <= MAX_NO_OF_MANAGED_LICENCES);
                i2++;
            }
            while (i2 <= 6);
            // A closing encoded "a" follows the 84 date characters at position 142.
            sw.Write(this.EncodeChar("a"));
            sw.Close();
            CreateEnhancedLicenceFile = true;
            return CreateEnhancedLicenceFile;
        }
        /// <summary>
        /// Returns false and shows a message on any failure, including a missing file, an empty
        /// file (null line) or an empty first line.
        /// </summary>
        public bool ReadLicenceFile()
        {
            bool ReadLicenceFile = false;
            // The reset is needed because ReadEnhancedLicenceFile appends to LicenceExpiryDate;
            // without it a second read would join new characters onto old ones.
            this.InitialiseLicenceData();
            try
            {
                this.sr = new StreamReader(this.m_LicenceFile);
                // Only the first line is parsed; both layouts store everything on one line.
                this.LicenceLine = this.sr.ReadLine();
                this.sr.Close();
                bool flag = Operators.CompareString(this.LicenceLine.Substring(0, 1), "1", false) != 0;
                if (flag)
                {
                    this.m_IsOldLicenceFile = true;
                    flag = this.ReadOldLicenceFile();
                    if (flag)
                    {
                        ReadLicenceFile = true;
                    }
                }
                else
                {
                    this.m_IsOldLicenceFile = false;
                    flag = this.ReadEnhancedLicenceFile();
                    if (flag)
                    {
                        ReadLicenceFile = true;
                    }
                }
            }
            catch (Exception ex3)
            {
                ProjectData.SetProjectError(ex3);
                Exception ex = ex3;
                MessageBox.Show("Unable to read licence file: " + ex.Message, TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ProjectData.ClearProjectError();
            }
            return ReadLicenceFile;
        }
        /// <summary>
        /// Relies on LicenceLine already being loaded; only the creation-date step is guarded, so
        /// later Substring failures reach the caller.
        /// </summary>
        public bool ReadEnhancedLicenceFile()
        {
            this.m_CreationDate = "";
            try
            {
                int i = 1;
                do
                {
                    // Positions 1–6 hold the creation date, kept as six characters with no
                    // separators.
                    this.m_CreationDate += this.DecodeChar(this.LicenceLine.Substring(i, 1));
                    i++;
                }
                while (i <= 6);
            }
            catch (Exception ex3)
            {
                ProjectData.SetProjectError(ex3);
                MessageBox.Show("Unable to read licence file creation date. " + Information.Err().Description, TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ProjectData.ClearProjectError();
                return false;
            }
            this.m_ProcessorID = "";
            int i2 = 7;
            do
            {
                string CharVal = this.DecodeChar(this.LicenceLine.Substring(i2, 1));
                this.m_ProcessorID += CharVal;
                i2++;
            }
            while (i2 <= 22);
            int i3 = 1;
            do
            {
                // Reads licence flags from positions 23–36, matching the writer's flags for slots
                // 1–14.
                bool flag = Operators.CompareString(this.DecodeChar(this.LicenceLine.Substring(22 + i3, 1)), "1", false) == 0;
                if (flag)
                {
                    this.Licence[i3] = 1;
                }
                else
                {
                    this.Licence[i3] = 0;
                }
                i3++;
            }
            while (i3 <= MAX_NO_OF_MANAGED_LICENCES);
            i3 = 1;
            do
            {
                // Module flags start at position 39, skipping the date character the writer puts
                // at 38.
                bool flag = Operators.CompareString(this.DecodeChar(this.LicenceLine.Substring(38 + i3, 1)), "1", false) == 0;
                if (flag)
                {
                    this.LicensedSEModule[i3] = 1;
                }
                else
                {
                    this.LicensedSEModule[i3] = 0;
                }
                i3++;
            }
            while (i3 <= MAX_NO_OF_MANAGED_MODULES);
            // Reverses the writer's interleaving: the running position p walks 58 onward through
            // six rounds of 14 slots.
            int p = 58;
            int i4 = 1;
            do
            {
                int j = 1;
                do
                {
                    this.LicenceExpiryDate[j] = this.LicenceExpiryDate[j] + this.DecodeChar(this.LicenceLine.Substring(p, 1));
                    p++;
                    j++;
                }
                while (j <= MAX_NO_OF_MANAGED_LICENCES);
                i4++;
            }
            while (i4 <= 6);
            // Slots whose flag is 0 hold random filler, so their expiry strings are cleared to "".
            int i5 = 1;
            do
            {
                bool flag = this.Licence[i5] == 0;
                if (flag)
                {
                    this.LicenceExpiryDate[i5] = "";
                }

                i5++;
            }
            while (i5 <= MAX_NO_OF_MANAGED_LICENCES);
            return true;
        }
        /// <summary>
        /// Older layout with no marker character: creation date at positions 0–5 and processor ID
        /// at 6–21, each shifted by 169.
        /// </summary>
        public bool ReadOldLicenceFile()
        {
            this.m_CreationDate = "";
            try
            {
                int i = 0;
                do
                {
                    this.m_CreationDate += Conversions.ToString(Strings.ChrW(Strings.AscW(this.LicenceLine.Substring(i, 1)) - 169));
                    i++;
                }
                while (i <= 5);
            }
            catch (Exception ex3)
            {
                ProjectData.SetProjectError(ex3);
                MessageBox.Show("Unable to read licence file creation date. " + Information.Err().Description, TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ProjectData.ClearProjectError();
                return false;
            }
            this.m_ProcessorID = "";
            int i2 = 6;
            do
            {
                string CharVal = Conversions.ToString(Strings.ChrW(Strings.AscW(this.LicenceLine.Substring(i2, 1)) - 169));
                this.m_ProcessorID += CharVal;
                i2++;
            }
            while (i2 <= 21);
            try
            {
                string CharVal = Conversions.ToString(Strings.ChrW(Strings.AscW(this.LicenceLine.Substring(i2, 1)) - 169));
                // Each expiry digit is stored at a base position plus the matching creation-date
                // digit, with bases 22, 32, 42, 52, 62 and 72. A creation date starting with 4
                // puts the first expiry character at 26. A non-digit creation character makes
                // ToInteger throw, which is reported as an expiry-date failure.
                CharVal = this.LicenceLine.Substring(22 + Conversions.ToInteger(this.m_CreationDate.Substring(0, 1)), 1);
                CharVal = Conversions.ToString(Strings.ChrW(Strings.AscW(CharVal) - 169));
                this.m_ExpiryDate = CharVal;
                CharVal = this.LicenceLine.Substring(32 + Conversions.ToInteger(this.m_CreationDate.Substring(1, 1)), 1);
                CharVal = Conversions.ToString(Strings.ChrW(Strings.AscW(CharVal) - 169));
                this.m_ExpiryDate += CharVal;
                CharVal = this.LicenceLine.Substring(42 + Conversions.ToInteger(this.m_CreationDate.Substring(2, 1)), 1);
                CharVal = Conversions.ToString(Strings.ChrW(Strings.AscW(CharVal) - 169));
                this.m_ExpiryDate += CharVal;
                CharVal = this.LicenceLine.Substring(52 + Conversions.ToInteger(this.m_CreationDate.Substring(3, 1)), 1);
                CharVal = Conversions.ToString(Strings.ChrW(Strings.AscW(CharVal) - 169));
                this.m_ExpiryDate += CharVal;
                CharVal = this.LicenceLine.Substring(62 + Conversions.ToInteger(this.m_CreationDate.Substring(4, 1)), 1);
                CharVal = Conversions.ToString(Strings.ChrW(Strings.AscW(CharVal) - 169));
                this.m_ExpiryDate += CharVal;
                CharVal = this.LicenceLine.Substring(72 + Conversions.ToInteger(this.m_CreationDate.Substring(5, 1)), 1);
                CharVal = Conversions.ToString(Strings.ChrW(Strings.AscW(CharVal) - 169));
                this.m_ExpiryDate += CharVal;
                // Reassembled as "dd/MM/yy"; an unparsable result makes ToDate on the next line
                // throw and the method return false.
                this.m_ExpiryDate = Strings.Left(this.m_ExpiryDate, 2) + "/" + Strings.Mid(this.m_ExpiryDate, 3, 2) + "/" + Strings.Right(this.m_ExpiryDate, 2);
                int Expired = checked((int)DateAndTime.DateDiff(DateInterval.Day, DateAndTime.Now.Date, Conversions.ToDate(this.m_ExpiryDate), Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1));
                // Unlike the enhanced reader, this path leaves CreationDate in slashed form.
                this.m_CreationDate = this.m_CreationDate.Substring(0, 2) + "/" + this.m_CreationDate.Substring(2, 2) + "/" + this.m_CreationDate.Substring(4, 2);
            }
            catch (Exception ex5)
            {
                ProjectData.SetProjectError(ex5);
                MessageBox.Show("Unable to read licence file expiry date." + Information.Err().Description, TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ProjectData.ClearProjectError();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Resets slots 1 onward only; index 0 is never used.
        /// </summary>
        private void InitialiseLicenceData()
        {
            int i = 1;
            do
            {
                this.LicenceExpiryDate[i] = "";
                this.Licence[i] = 0;
                i++;
            }
            while (i <= MAX_NO_OF_MANAGED_LICENCES);
            i = 1;
            do
            {
                this.LicensedSEModule[i] = 0;
                i++;
            }
            while (i <= MAX_NO_OF_MANAGED_MODULES);
        }
        /// <summary>
        /// Takes only the first character's code; an empty string fails.
        /// </summary>
        private string EncodeChar(string myChar)
        {
            return Conversions.ToString(Strings.ChrW(Strings.AscW(myChar) + 169));
        }
        private string DecodeChar(string MyChar)
        {
            return Conversions.ToString(Strings.ChrW(Strings.AscW(MyChar) - 169));
        }
        /// <summary>
        /// Queries WMI Win32_Processor and keeps the first processor's ProcessorId. Later
        /// processors are ignored once a value is set. With no instances the result is empty, which
        /// makes CreateEnhancedLicenceFile fail on its 16-character read.
        /// </summary>
        public string GetProcessorID()
        {
            ManagementObjectCollection.ManagementObjectEnumerator enumerator = null;
            string strProcessorID = string.Empty;
            ManagementClass managementClass = new ManagementClass("Win32_Processor");
            ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
            try
            {
                enumerator = managementObjectCollection.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ManagementObject managementObject = (ManagementObject)enumerator.Current;
                    bool flag = Operators.CompareString(strProcessorID, string.Empty, false) == 0;
                    if (flag)
                    {
                        strProcessorID = RuntimeHelpers.GetObjectValue(managementObject.Properties["ProcessorId"].Value).ToString();
                    }
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
            return strProcessorID;
        }
        public  Core()
        {
            this.m_LicenceFile = "";
            this.m_ProcessorID = "";
            this.m_IsOldLicenceFile = false;
            // Sizes of 15 and 20 make indices 1–14 and 1–19 valid, so enum values can index the
            // arrays directly.
            this.LicenceExpiryDate = new string[15];
            this.LicensedSEModule = new int[20];
            this.Licence = new int[15];
            this.InitialiseLicenceData();
        }
    }
}
