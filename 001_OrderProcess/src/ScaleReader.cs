/*
 * Finds USB HID scales through the Windows SetupDi and HID APIs and reads weight reports from one
 * of them. FindScales walks every present HID interface, opens each briefly to read its IDs and
 * strings, and keeps those whose manufacturer string matches a fixed list. A caller passes one
 * returned DevicePath to Connect, which stores a read/write handle in the ScaleReader. ReadValue
 * then reads one raw report from that handle and decodes it into a ScaleReport. Disconnect or
 * Dispose closes the handle, and ReadValue returns null before any Connect or after Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace OrderProcess
{
    //possible status values
    public enum ScaleStatus
    {
        /// <summary>
        /// ReadValue also sets Fault when the read fails or returns fewer than six bytes, not only
        /// for a status byte of 1; the other values equal the byte they are decoded from, and
        /// Unknown covers every unlisted byte.
        /// </summary>
        Fault = -1,
        StableAtZero = 2,
        InMotion = 3,
        WeightStable = 4,
        UnderZero = 5,
        OverWeight = 6,
        RequiresCalibration = 7,
        RequiresRezeroing = 8,
        RequiresGEO = 9,
        Unknown = 10
    }

    //possible unit values
    public enum WeightUnit
    {
        /// <summary>
        /// Each value equals the unit byte ReadValue decodes it from; UnitUnknown also covers any
        /// byte outside 1 to 12.
        /// </summary>
        UnitUnknown = 0,
        UnitMilligram = 1,
        UnitGram = 2,
        UnitKilogram = 3,
        UnitCarats = 4,
        UnitTaels = 5,
        UnitGrains = 6,
        UnitPennyweights = 7,
        UnitMetricTon = 8,
        UnitAvoirTon = 9,
        UnitTroyOunce = 10,
        UnitOunce = 11,
        UnitPound = 12,

    }

    /// <summary>
    /// One decoded report from ReadValue; the raw weight bytes are kept apart and combined only
    /// when Weight is read.
    /// </summary>
    public class ScaleReport
    {
        public uint ReportId { get; set; }
        public ScaleStatus Status { get; set; }
        public WeightUnit Unit { get; set; }
        /// <summary>
        /// Signed power-of-ten exponent for the raw weight, taken from report byte 3 read as a
        /// two's complement value.
        /// </summary>
        public int Scaling { get; set; }
        public uint WeightLsb { get; set; }
        public uint WeightMsb { get; set; }
        /// <summary>
        /// Win32 error code, set only when the ReadFile call itself fails; zero otherwise.
        /// </summary>
        public int ErrorCode { get; set; }
        /// <summary>
        /// Joins the two weight bytes into a 16-bit raw count and scales it by ten to the Scaling
        /// power; for example Msb 1, Lsb 44 and Scaling -1 give (256 + 44) × 0.1 = 30 in the
        /// reported Unit.
        /// </summary>
        public double Weight
        {
            get
            {
                return Math.Pow(10, Scaling) * (this.WeightMsb * 256 + this.WeightLsb);
            }
        }
    }


    /// <summary>
    /// One matching device from FindScales; DevicePath is the value to pass to Connect, and the IDs
    /// and strings come from the HID attributes.
    /// </summary>
    public class Scale
    {
        public string Title { get; set; }
        public string Manufacturer { get; set; }
        public uint ProductId { get; set; }
        public uint VendorId { get; set; }
        public string DevicePath { get; set; }
    }

    //reads values from `Dymo M* USB Scales
    public class ScaleReader : IDisposable
    {
        /// <summary>
        /// Handle from Connect; IntPtr.Zero means no connection, which ReadValue and Disconnect
        /// check.
        /// </summary>
        private IntPtr deviceHandle;

        public string DevicePath { get; private set; }
        /// <summary>
        /// Set by Connect to the Win32 error when opening the device fails; a later successful
        /// Connect does not clear it.
        /// </summary>
        public int LastError { get; private set; }

        public ScaleReader()
        {
            deviceHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Opens an existing device path, sharing read and write so other processes can keep the
        /// device open; the raw handle is returned unchecked, and callers compare it with -1, the
        /// failure value of CreateFile.
        /// </summary>
        private IntPtr CreateFileHandle(string inDevicePath, uint inAccessMode)
        {
            NativeMethods.SECURITY_ATTRIBUTES attributes = new NativeMethods.SECURITY_ATTRIBUTES();
            attributes.lpSecurityDescriptor = IntPtr.Zero;
            attributes.bInheritHandle = true; // Must be true for security to access file path on Vista 64-bit
            attributes.nLength = Marshal.SizeOf(attributes);

            return NativeMethods.CreateFile(inDevicePath, // file to open
                                            inAccessMode, // access mode
                                            NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE, // share mode
                                            IntPtr.Zero, // security descriptor
                                            NativeMethods.OPEN_EXISTING, // how to create                        
                                            0, // file attributes
                                            IntPtr.Zero); // handle to template file
        }



        //search the hid device list for scales
        public Scale[] FindScales()
        {
            List<Scale> scales = new List<Scale>();

            Guid guid;
            IntPtr hDeviceInfo;

            NativeMethods.SP_DEVINFO_DATA DeviceInfoData = new NativeMethods.SP_DEVINFO_DATA();
            NativeMethods.SP_DEVICE_INTERFACE_DATA interfaceData = new NativeMethods.SP_DEVICE_INTERFACE_DATA();
            NativeMethods.SP_DEVICE_INTERFACE_DETAIL_DATA functionClassDeviceData = new NativeMethods.SP_DEVICE_INTERFACE_DETAIL_DATA();

            // HidD_GetHidGuid gives the HID interface class, and SetupDiGetClassDevs lists only
            // devices present now that expose it; the set is released with
            // SetupDiDestroyDeviceInfoList at the end.
            NativeMethods.HidD_GetHidGuid(out guid);

            hDeviceInfo = NativeMethods.SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, NativeMethods.DIGCF_PRESENT | NativeMethods.DIGCF_DEVICEINTERFACE);

            // The cbSize needs to be exactly sizeof(SP_DEVINFO_DATA), so it is
            // taken from the marshalled size rather than hard coded.
            DeviceInfoData.cbSize = (uint)Marshal.SizeOf(DeviceInfoData);

            interfaceData.cbSize = Marshal.SizeOf(interfaceData);

            // The detail struct's cbSize must be the size of its fixed header, not the marshalled
            // size of the whole struct with its path buffer, and that header size differs between
            // 64-bit and 32-bit processes.
            if (IntPtr.Size == 8) // for 64 bit operating systems
                functionClassDeviceData.cbSize = 8;
            else
                // for 32 bit systems
                functionClassDeviceData.cbSize = 4 + Marshal.SystemDefaultCharSize;

            uint DeviceIndex = 0;
            // The outer loop walks each device in the set by index until SetupDiEnumDeviceInfo
            // returns false past the last one; the inner loop does the same for each HID interface
            // of that device.
            while (NativeMethods.SetupDiEnumDeviceInfo(hDeviceInfo, DeviceIndex, ref DeviceInfoData)) // create a Device Info Set
            {
                uint MemberIndex = 0;
                while (NativeMethods.SetupDiEnumDeviceInterfaces(hDeviceInfo, ref DeviceInfoData,
                                                                      ref guid, MemberIndex, ref interfaceData))
                {
                    uint RequiredSize;

                    bool success = NativeMethods.SetupDiGetDeviceInterfaceDetail(hDeviceInfo,
                                        ref interfaceData,
                                        ref functionClassDeviceData,
                                        256u, // Needs to be 256 here
                                        out RequiredSize,
                                        ref DeviceInfoData);

                    // if we made it this far then we have the STRING we want to pass to CreateFile()
                    IntPtr hFile = CreateFileHandle(functionClassDeviceData.DevicePath, 0);
                    // Access mode 0 opens the device only for querying attributes, so a scale held
                    // open elsewhere can still be listed; devices that fail to open are skipped.
                    if (hFile.ToInt32() != -1)
                    {
                        NativeMethods.HIDD_ATTRIBUTES deviceAttributes = new NativeMethods.HIDD_ATTRIBUTES();
                        // HidD_GetAttributes needs Size set to the struct size before the call.
                        deviceAttributes.Size = Marshal.SizeOf(deviceAttributes);
                        success = NativeMethods.HidD_GetAttributes(hFile, ref deviceAttributes);
                        if (success)
                        {
                            Scale scale = new Scale();
                            scale.ProductId = deviceAttributes.ProductID;
                            scale.VendorId = deviceAttributes.VendorID;
                            scale.DevicePath = functionClassDeviceData.DevicePath;
                            // The HID string calls write UTF-16 into a caller buffer; 1024 bytes
                            // is the size passed so the call cannot write past it. A failed call
                            // leaves the buffer unwritten, so the name is empty then.
                            IntPtr manufacturerStringPtr = Marshal.AllocHGlobal(1024);
                            bool named = NativeMethods.HidD_GetManufacturerString(hFile,
                                manufacturerStringPtr, 1024);
                            scale.Manufacturer = named ? Marshal.PtrToStringUni(manufacturerStringPtr) : string.Empty;
                            Marshal.FreeHGlobal(manufacturerStringPtr);

                            IntPtr productStringPtr = Marshal.AllocHGlobal(1024);
                            named = NativeMethods.HidD_GetProductString(hFile,
                                productStringPtr, 1024);
                            scale.Title = named ? Marshal.PtrToStringUni(productStringPtr) : string.Empty;
                            Marshal.FreeHGlobal(productStringPtr);

                            // A device is kept only if its manufacturer string contains one of
                            // these spellings, equals IT exactly, or starts with SK; the checks
                            // are case-sensitive, which is why several spellings of each name are
                            // listed.
                            if (scale.Manufacturer.Contains("DYMO") ||
                                scale.Manufacturer.Contains("Dymo") ||
                                scale.Manufacturer.Contains("Paidi") ||
                                scale.Manufacturer.Contains("paidi") ||
                                scale.Manufacturer.Contains("PAIDI") ||
                                scale.Manufacturer.Equals("IT") ||
                                scale.Manufacturer.Contains("MAIRE") ||
                                scale.Manufacturer.Contains("Maire") ||    
                                scale.Manufacturer.Contains("maire") ||    
                                scale.Manufacturer.Contains("METTLER") ||    
                                scale.Manufacturer.Contains("Mettler") ||    
                                scale.Manufacturer.Contains("mettler") ||    
                                scale.Manufacturer.StartsWith("SK"))    
                            {
                                scales.Add(scale);
                            }
                        }



                        // The query handle is closed for every device that opened, whether or not
                        // it matched.
                        NativeMethods.CloseHandle(hFile);


                    }

                    MemberIndex++;
                }

                DeviceIndex++;
            }

            NativeMethods.SetupDiDestroyDeviceInfoList(hDeviceInfo);


            return scales.ToArray();
        }


        //connects to the selected scale
        public void Connect(string devicePath)
        {
            // Any previous handle is closed first so that reconnecting to another scale does not
            // leak it.
            if (deviceHandle != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(deviceHandle);
            }
            // Read and write access here, unlike the zero-access query handle in FindScales, so
            // that ReadValue can read reports.
            deviceHandle = CreateFileHandle(devicePath,
                                            NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE); // access mode);
            if (deviceHandle.ToInt32() == -1)
            {
                this.LastError = Marshal.GetLastWin32Error();
            }
        }



        //reads a value from the scale
        public ScaleReport ReadValue()
        {
            if (this.deviceHandle == IntPtr.Zero)
                return null;

            ScaleReport sr = new ScaleReport();


            uint count = 0;

            // The report is read into unmanaged memory and then copied into a managed array; 10
            // bytes is the largest report taken, and the native buffer is freed at the end on both
            // paths.
            IntPtr lpInBuffer = Marshal.AllocHGlobal(10);
            byte[] buffer = new byte[10];

            // The handle is opened without overlapped flags and no OVERLAPPED is passed, so the
            // call blocks until the device delivers a report; count receives the number of bytes
            // actually read.
            int success = NativeMethods.ReadFile(deviceHandle,
                                     lpInBuffer,
                                     10,
                                    ref count,
                                     IntPtr.Zero);

            //>0 == success
            if (success > 0)
            {
                Marshal.Copy(lpInBuffer, buffer, 0, 10);

                // Six bytes are needed for report ID, status, unit, scaling and the two weight
                // bytes; a shorter read is reported as Fault with no weight.
                if (count < 6)
                {
                    sr.Status = ScaleStatus.Fault;
                }
                else
                {
                    sr.ReportId = buffer[0];

                    // Byte 1 is the status code; each listed value maps to the enum member with
                    // the same number, and byte 2 below is mapped to the unit the same way.
                    switch (buffer[1])
                    {
                        case 1:
                            sr.Status = ScaleStatus.Fault;
                            break;
                        case 2:
                            sr.Status = ScaleStatus.StableAtZero;
                            break;
                        case 3:
                            sr.Status = ScaleStatus.InMotion;
                            break;
                        case 4:
                            sr.Status = ScaleStatus.WeightStable;
                            break;
                        case 5:
                            sr.Status = ScaleStatus.UnderZero;
                            break;
                        case 6:
                            sr.Status = ScaleStatus.OverWeight;
                            break;
                        case 7:
                            sr.Status = ScaleStatus.RequiresCalibration;
                            break;
                        case 8:
                            sr.Status = ScaleStatus.RequiresRezeroing;
                            break;
                        case 9:
                            sr.Status = ScaleStatus.RequiresGEO;
                            break;
                        default:
                            sr.Status = ScaleStatus.Unknown;
                            break;
                    }


                    switch (buffer[2])
                    {
                        case 1:
                            sr.Unit = WeightUnit.UnitMilligram;
                            break;
                        case 2:
                            sr.Unit = WeightUnit.UnitGram;
                            break;
                        case 3:
                            sr.Unit = WeightUnit.UnitKilogram;
                            break;
                        case 4:
                            sr.Unit = WeightUnit.UnitCarats;
                            break;
                        case 5:
                            sr.Unit = WeightUnit.UnitTaels;
                            break;
                        case 6:
                            sr.Unit = WeightUnit.UnitGrains;
                            break;
                        case 7:
                            sr.Unit = WeightUnit.UnitPennyweights;
                            break;
                        case 8:
                            sr.Unit = WeightUnit.UnitMetricTon;
                            break;
                        case 9:
                            sr.Unit = WeightUnit.UnitAvoirTon;
                            break;
                        case 10:
                            sr.Unit = WeightUnit.UnitTroyOunce;
                            break;
                        case 11:
                            sr.Unit = WeightUnit.UnitOunce;
                            break;
                        case 12:
                            sr.Unit = WeightUnit.UnitPound;
                            break;
                        default:
                            sr.Unit = WeightUnit.UnitUnknown;
                            break;
                    }

                    // Reinterprets the unsigned byte as signed: 0 to 127 stay as they are, 128 to
                    // 255 become negative, so 255 gives -1 and 254 gives -2.
                    sr.Scaling = buffer[3] < 128 ? buffer[3] : (buffer[3] - 256);
                    // Bytes 4 and 5 are the low and high halves of the raw weight, combined later
                    // by ScaleReport.Weight.
                    sr.WeightLsb = buffer[4];
                    sr.WeightMsb = buffer[5];
                }

            }
            else
            {
                // A failed ReadFile yields a Fault report carrying the Win32 error rather than
                // null.
                sr.Status = ScaleStatus.Fault;
                sr.ErrorCode = Marshal.GetLastWin32Error();
            }

            Marshal.FreeHGlobal(lpInBuffer);

            return sr;
        }

        //disconnect
        public void Disconnect()
        {
            if (this.deviceHandle != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(this.deviceHandle);
            }
            // The field is reset even if no handle was open, so Disconnect can be called
            // repeatedly and a later ReadValue returns null.
            this.deviceHandle = IntPtr.Zero;

        }


        #region IDisposable Members

        /// <summary>
        /// Disposing only disconnects, so the reader can be connected again afterwards.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        #endregion
    }
}
