/*
 * Static helpers for the memory tools: byte-size and address formatting, parsing of decimal or hex
 * address text aligned to pointer size, lookups into the project environment, clamping, and
 * HSV/RGB color conversion. The environment lookups start from APEnvironment's primary project and
 * return null, an empty result or Guid.Empty when there is none. These lookups cover target
 * settings, runtime version, memory areas, compile or reference contexts, applications and
 * core-dump state. GetAreaList reads target settings to decide whether code areas are kept, then
 * filters the compile context's areas. Clamp01 and InverseLerp supply RangeSelection's fractions,
 * and RGBToHSV and HSVToRGB are combined in GetSimilarColors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core = PELTELOR.ElreVia.Core;
using System.Windows.Forms;
using System.Reflection;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;
using LanguageModel = PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
    public class Utilities
    {
        private const double BYTE_UNIT_INCREMENT = 1024d;
        private const int NEXT_BYTE_UNIT_AFTER = 999;

        public static string FormatByteValue(ulong byteCount)
        {
            int unitIndex = 0;
            double value = byteCount;
            // The empty-bodied loop divides by 1024 while the value is above 999 and a larger unit
            // exists: 1,500,000 becomes 1464.84 KB and then 1.43 MB, 1000 becomes 0.98 KB, and
            // anything beyond TB stays in TB.
            for (; value > NEXT_BYTE_UNIT_AFTER && unitIndex < ByteUnits.Length - 1; value /= BYTE_UNIT_INCREMENT, unitIndex++)
            {
            }
            // "0.##" prints at most two decimals and drops trailing zeros, so 512 gives "512
            // Bytes".
            return $"{value:0.##} {ByteUnits[unitIndex]}";
        }

        private static readonly string[] ByteUnits = new string[] { "Bytes", "KB", "MB", "GB", "TB" };

        public static string GetAddressFormat(int pointerSize)
        {
            // Builds a composite format string with two hex digits per pointer byte: pointerSize 4
            // gives "0x{0:X8}", so 255 formats as 0x000000FF.
            return "0x{0:X" + (pointerSize * 2) + "}";
        }

        internal static ulong AlignAddress(ulong address, int pointerSize)
        {
            var size = (uint) pointerSize;
            // Rounds down to a multiple of the pointer size by integer division, so 0x1007 with
            // size 4 becomes 0x1004; pointerSize must not be zero.
            return (address / size) * size;
        }

        internal static bool ConvertToUInt(string value, int pointerSize, out ulong result)
        {
            result = 0;
            uint result32 = 0;

            var toParse = value;
            var style = System.Globalization.NumberStyles.Integer;

            // Only the exact prefixes "0x" and "16#" select hex, so "0X10" is parsed as decimal;
            // plain text is parsed with NumberStyles.Integer, which allows surrounding whitespace.
            if (value.StartsWith("0x"))
            {
                toParse = value.Substring(2);
                style = System.Globalization.NumberStyles.HexNumber;
            }
            else if (value.StartsWith("16#"))
            {
                style = System.Globalization.NumberStyles.HexNumber;
                toParse = value.Substring(3);
            }

            bool parsed = false;
            // Only pointer size 8 parses a 64-bit value; any other size parses a 32-bit value, so
            // "0x100000000" fails when pointers are 4 bytes.
            if (pointerSize == 8)
            {
                parsed = UInt64.TryParse(toParse, style, null, out result);
            }
            else
            {
                parsed = UInt32.TryParse(toParse, style, null, out result32);
                //Convert to UInt64
                result = result32;
            }
            
            // On failure TryParse leaves 0, so the method returns false with result 0. Zero is
            // returned unaligned, and "0x1003" with size 4 yields 0x1000 and true.
            if (parsed && result > 0)
            {
                result = AlignAddress(result, pointerSize);
            }

            return parsed;
        }

        internal static PELTELOR.ElreVia.Core.LanguageModel.IArea[] GetAreaList(Guid appGuid, bool ignoreVisibility)
        {
            // Code areas stay visible when visibility is ignored or when no target settings are
            // found.
            bool showCodeAreas = true;

            if (!ignoreVisibility)
            {
                var ts = GetTargetSettings(appGuid);

                if (ts != null)
                {
                    showCodeAreas = LocalTargetSettings.ShowCodeAreas.GetBoolValue(ts);
                }
            }

            return GetAreaListWithCodeAreas(appGuid, showCodeAreas);
        }

        internal static PELTELOR.ElreVia.Core.LanguageModel.IArea[] GetAreaListWithCodeAreas(Guid appGuid, bool showCodeAreas)
        {
            LList<PELTELOR.ElreVia.Core.LanguageModel.IArea> list = new LList<PELTELOR.ElreVia.Core.LanguageModel.IArea>();

            var comContext = APEnvironment.LanguageModelMgr.GetCompileContext(appGuid) as PELTELOR.ElreVia.Core.LanguageModel.ICompileContext12;
            // Without a compile context of type ICompileContext12 the area list is empty.
            if (comContext == null)
            {
                return Array.Empty<PELTELOR.ElreVia.Core.LanguageModel.IArea>();
            }

            foreach (var area in comContext.GetDataManager().Areas)
            {
                //Remove internal stuff
                if (!showCodeAreas && area.Flags == PELTELOR.ElreVia.Core.LanguageModel.DataSegmentFlags.Code)
                {
                    continue;
                }

                //Blacklist areas that we know are bad
                if (area.Size >= int.MaxValue)
                {
                    continue;
                }

                list.Add(area);
            }

            return list.ToArray();
        }

        public static Core.TargetSettings.ITargetSettings GetTargetSettings(Guid appGuid)
        {
            if (APEnvironment.Engine.Projects.PrimaryProject == null)
            {
                return null;
            }

            // The application's nearest device ancestor supplies the device identification used to
            // look up the target settings.
            Guid guid = GetDeviceObjectGuid(APEnvironment.Engine.Projects.PrimaryProject.Handle, appGuid);
            var md = APEnvironment.ObjectMgr.GetObjectToRead(APEnvironment.Engine.Projects.PrimaryProject.Handle, guid);
            if (md == null)
            {
                return null;
            }

            var ido = md.Object as IDeviceObject;
            if (ido == null)
            {
                return null;
            }
            return APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(ido.DeviceIdentification);
        }

        internal static Version GetRuntimeVersion(Guid appGuid)
        {
            Core.TargetSettings.ITargetSettings ts = GetTargetSettings(appGuid);
            if (ts == null)
            {
                return new Version(0, 0, 0, 0);
            }
            string s = LocalTargetSettings.RuntimeVersion.GetStringValue(ts);
            try
            {
                return new Version(s);
            }
            catch
            {
                return new Version(0, 0, 0, 0);
            }

        }

        private static Guid GetDeviceObjectGuid(int nProjectHandle, Guid applicationGuid)
        {
            IMetaObjectStub stub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, applicationGuid);
            // Walks up the parent chain one stub at a time and never tests the application's own
            // stub. It returns the first ancestor whose type is a device object, or Guid.Empty
            // once the root is reached.
            while (stub.ParentObjectGuid != Guid.Empty)
            {
                stub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, stub.ParentObjectGuid);
                if (typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType))
                {
                    return stub.ObjectGuid;
                }
            }
            return Guid.Empty;
        }

        internal static bool IsHexChar(char c)
        {
            // Accepts only ASCII hex digits, in both letter cases.
            return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
        }

        public static IEnumerable<Tuple<PELTELOR.ElreVia.Core.LanguageModel.ISignature, PELTELOR.ElreVia.Core.LanguageModel.IVariable>> FindAllVarsInclInherited(PELTELOR.ElreVia.Core.LanguageModel.ICompileContext comcon, PELTELOR.ElreVia.Core.LanguageModel.ISignature sign)
        {
            // Lazy iterator: nothing runs until enumerated. It yields the signature's own
            // variables first, then those of each base in turn, each paired with the signature
            // that declares it; a BaseSignatureId of -1 or a base that is not found ends the walk.
            foreach (var item in sign.All)
            {
                yield return new Tuple<PELTELOR.ElreVia.Core.LanguageModel.ISignature, PELTELOR.ElreVia.Core.LanguageModel.IVariable>(sign, item);
            }

            if (sign.BaseSignatureId != -1)
            {
                var baseSig = comcon.GetSignatureById(sign.BaseSignatureId);
                if (baseSig != null)
                {
                    foreach (var v in FindAllVarsInclInherited(comcon, baseSig))
                    {
                        yield return v;
                    }
                }
            }
        }

        public static PELTELOR.ElreVia.Core.LanguageModel.ICompileContext12 GetCompileOrRefContext(Guid appguid)
        {
            return GetCompileOrRefContext(appguid, out _);
        }

        public static PELTELOR.ElreVia.Core.LanguageModel.ICompileContext12 GetCompileOrRefContext(Guid appguid, out bool isRefContext)
        {
            isRefContext = false;
            // An empty guid returns null with isRefContext false.
            if (appguid == Guid.Empty)
            {
                return null;
            }
            var comcon = APEnvironment.LanguageModelMgr.GetCompileContext(appguid)  as PELTELOR.ElreVia.Core.LanguageModel.ICompileContext12;
            if (comcon == null)
            {
                // The reference context is tried only when no compile context of type
                // ICompileContext12 exists, and isRefContext is true only when this fallback
                // returns one.
                comcon = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(appguid) as PELTELOR.ElreVia.Core.LanguageModel.ICompileContext12;
                isRefContext = comcon != null;
            }
            return comcon;
        }

        public static Guid ActiveApp
        {
            get
            {
                if (APEnvironment.Engine.Projects.PrimaryProject == null)
                {
                    return Guid.Empty;
                }

                return APEnvironment.Engine.Projects.PrimaryProject.ActiveApplication;
            }
        }

        internal static bool CoreDumpIsLoaded(Guid appGuid)
        {
            var onlApp = APEnvironment.OnlineMgr.GetApplication(appGuid);

            // When GetApplication gives null, IsCoreDump returns false and the && stops before
            // IsLoggedIn is read.
            return IsCoreDump(onlApp) && onlApp.IsLoggedIn;
        }

        internal static bool IsCoreDump(PELTELOR.ElreVia.Core.Online.IOnlineApplication onlApp)
        {
            // A core dump is recognized only by type, as an online application implementing
            // ICustomOnlineApplication.
            return onlApp is PELTELOR.ElreVia.Core.Online.ICustomOnlineApplication;
        }

        /// <summary>
        /// Lazily yields every application object of the primary project with its full name, and
        /// yields nothing when there is no project or its handle is negative.
        /// </summary>
        internal static IEnumerable<ViewData.ApplicationOption> CollectApplications()
        {
            if (APEnvironment.Engine.Projects.PrimaryProject == null)
            {
                yield break;
            }

            int handle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
            if (handle < 0)
            {
                yield break;
            }

            foreach (Guid objectGuid in APEnvironment.ObjectMgr.GetAllObjects(handle))
            {
                // Existence is checked before the stub is read, so GUIDs listed for objects that
                // do not exist are skipped.
                if (APEnvironment.ObjectMgr.ExistsObject(handle, objectGuid))
                {
                    IMetaObjectStub stub = APEnvironment.ObjectMgr.GetMetaObjectStub(handle, objectGuid);
                    if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(stub.ObjectType))
                    {
                        string fullName = APEnvironment.ObjectMgr.GetFullName(handle, objectGuid);
                        ViewData.ApplicationOption option = new ViewData.ApplicationOption
                        {
                            Name = fullName,
                            Value = objectGuid
                        };
                        yield return option;
                    }
                }
            }
        }

        /// <summary>
        /// Expects a &lt;= b; the lower bound is tested first, so with a &gt; b a value below a
        /// returns a.
        /// </summary>
        public static int Clamp(int v, int a, int b)
        {
            if (v < a)
            {
                return a;
            }
            if (v > b)
            {
                return b;
            }
            return v;
        }

        public static double Clamp(double v, double a, double b)
        {
            if (v < a)
            {
                return a;
            }
            if (v > b)
            {
                return b;
            }
            return v;
        }

        public static double Clamp01(double v) => Clamp(v, 0, 1);
        /// <summary>
        /// Gives the clamped fraction of v between a and b: v 54, a 8, b 192 gives 46 / 184 = 0.25,
        /// and values outside the range map to 0 or 1.
        /// </summary>
        public static double InverseLerp(double v, double a, double b) => Clamp01((v - a) / (b - a));

        /// <summary>
        /// h is in degrees from 0 to 360; s and v are fractions from 0 to 1.
        /// </summary>
        public struct HSV
        {
            public double h;
            public double s;
            public double v;
        }

        public static Color HSVToRGB(HSV hsv)
        {
            var h = Clamp(hsv.h, 0, 360);
            var s = Clamp01(hsv.s);
            var v = Clamp01(hsv.v);

            double r, g, b;
            // Zero saturation gives a gray with every channel equal to v.
            if (s <= 0)
            {
                r = g = b = v;
            }
            else
            {
                // The hue is split into six 60° sectors, and fraction is the position inside the
                // sector; h = 90 gives sector 1 and fraction 0.5.
                var hueSector = h / 60;
                var hueSectorInt = (int)Math.Floor(hueSector);
                var fraction = hueSector - hueSectorInt;
                // min is the lowest channel, mid1 falls and mid2 rises across the sector, and they
                // are assigned by sector below.
                var min = v * (1 - s);
                var mid1 = v * (1 - s * fraction);
                var mid2 = v * (1 - s * (1 - fraction));
                switch (hueSectorInt)
                {
                    case 0:
                    // h = 360 gives sector 6, which is treated like sector 0, pure red at full
                    // saturation.
                    case 6:
                        r = v;
                        g = mid2;
                        b = min;
                        break;
                    case 1:
                        r = mid1;
                        g = v;
                        b = min;
                        break;
                    case 2:
                        r = min;
                        g = v;
                        b = mid2;
                        break;
                    case 3:
                        r = min;
                        g = mid1;
                        b = v;
                        break;
                    case 4:
                        r = mid2;
                        g = min;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = min;
                        b = mid1;
                        break;
                    default:
                        r = g = b = 0d;
                        break;
                }
            }

            // Channels are scaled by 256 and then clamped to 255, so 1.0 gives 255 and 0.5 gives
            // 128.
            var R = (int)Clamp(r * 256, 0, 255);
            var G = (int)Clamp(g * 256, 0, 255);
            var B = (int)Clamp(b * 256, 0, 255);

            return Color.FromArgb(R, G, B);
        }

        public static HSV RGBToHSV(Color c)
        {
            var fR = c.R / 255d;
            var fG = c.G / 255d;
            var fB = c.B / 255d;

            var col = new double[] { fR, fG, fB };
            var cmin = col.Min();
            var cmax = col.Max();
            var delta = cmax - cmin;

            double hue;
            // Grays, where all channels are equal, get hue 0 and skip the division by a zero
            // delta.
            if (cmax == cmin)
            {
                hue = 0.0;
            }
            else if (cmax == fR)
            {
                // When red is largest the hue can be negative; magenta (255, 0, 255) gives -60,
                // which the wrap below turns into 300.
                hue = 60 * (fG - fB) / delta;
            }
            else if (cmax == fG)
            {
                hue = 60 * (2 + (fB - fR) / delta);
            }
            else
            {
                hue = 60 * (4 + (fR - fG) / delta);
            }

            if (hue < 0)
            {
                hue += 360;
            }

            double saturation;
            // Black has no saturation, and this check avoids dividing by zero.
            if (cmax == 0)
            {
                saturation = 0;
            }
            else
            {
                saturation = delta / cmax;
            }

            //Skip dividing by 100 and then multiplying by 100
            double value = cmax;

            return new HSV
            {
                h = Clamp(hue, 0, 360),
                s = Clamp01(saturation),
                v = Clamp01(value)
            };
        }

        public static Color[] GetSimilarColors(Color color, int n)
        {
            // Only the hue and value of the input are used; its own saturation is ignored.
            var hsv = RGBToHSV(color);

            var res = new Color[n];

            // Saturation falls from 1 in steps of 1/n: n = 4 gives 1, 0.75, 0.5 and 0.25, so the
            // last color never reaches gray. n = 0 gives an empty array.
            var incr = 1.0 / n;
            var sat = 1.0;

            for (int i = 0; i < n; i++)
            {
                var newColor = HSVToRGB(new HSV
                {
                    h = hsv.h,
                    s = sat,
                    v = hsv.v
                });

                res[i] = newColor;
                sat -= incr;
            }

            return res;
        }
    }
}
