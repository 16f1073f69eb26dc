/*
 * Collects hardware and operating-system facts about the running machine and turns ArcGIS map
 * service metadata into plain text, mostly for logging. A single shared instance is created lazily
 * under a lock. Its memory methods read Microsoft.VisualBasic.Devices.ComputerInfo and convert
 * bytes to megabytes, and the threshold checks build on those readings. The ArcGIS part walks a
 * Map's layers and handles only dynamic and tiled map service layers. For each service or sublayer
 * it calls GetMetadata or GetMetadata2, which append a fixed-order block of "Label: value" lines
 * to one shared StringBuilder and end it with a separator. Nothing is cached apart from the
 * singleton, so every call reads fresh values.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.VisualBasic.Devices;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.ArcGISServices;
using System.Windows;
using System.Text;
using Esri.ArcGISRuntime.Geometry;
using System.Collections.Generic;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime;

namespace JalreRia.Helpers
{
    /// <summary>
    /// Helper class to retrieve system hardware information
    /// </summary>
    /// <remarks>
    /// Use: SystemInfo.Instance
    /// </remarks>
    public sealed class SystemInfo
    {
        #region Singleton
        /// <summary>
        /// Marked volatile so that a thread reading it outside the lock sees the fully constructed
        /// instance that another thread published, not a stale null.
        /// </summary>
        private static volatile SystemInfo _instance;
        /// <summary>
        /// Private lock object, used only by the Instance getter while it creates the singleton.
        /// </summary>
        private static object _syncRoot = new Object();

        //Singleton-Instanz
        public static SystemInfo Instance
        {
            // The class declares no constructor, so the compiler supplies a public one; the getter
            // does not stop other code from calling new SystemInfo() directly.
            get
            {
                // The first check lets every call after creation return at once without taking the
                // lock.
                if (_instance == null)
                {
                    // Threads that both saw null take turns here, and only the first one inside
                    // creates the instance.
                    lock (_syncRoot)
                    {
                        // The second check inside the lock stops a thread that waited on the lock
                        // from replacing the instance the first thread already built.
                        if (_instance == null)
                            _instance = new SystemInfo();
                    }
                }
                // Once set, the same instance is returned on every later call; it is never reset.
                return _instance;
            }
        }
        #endregion

        #region Memory / Cores
        /// <summary>
        /// Returns the amount of MB RAM available from the system
        /// </summary>
        /// <remarks>
        /// Uses Microsoft.VisualBasic.Devices.ComputerInfo
        /// </remarks>
        /// <returns>Available physical memory in MB</returns>
        public int GetAvailableMBytes()
        {
            // Any exception from ComputerInfo or from the conversion is swallowed, and the method
            // then reports 0.
            try
            {
                //Ergebniswert initialisieren
                int myMBytes = 0;

                //RAM-Wert ermitteln anhand Microsoft.VisualBasic.Devices.ComputerInfo
                ComputerInfo myComputerInfo = new ComputerInfo();
                // 1048576 is 1024 * 1024 bytes per MB; for example, 3,271,557,120 available bytes
                // / 1048576.0 = 3120.0, which becomes 3120. Math.Round with 0 digits uses banker's
                // rounding, so an exact x.5 goes to the even neighbour (2.5 → 2).
                myMBytes = Convert.ToInt32(Math.Round(myComputerInfo.AvailablePhysicalMemory / 1048576.0, 0));

                //Ergebnis zurückgeben
                return myMBytes;
            }
            catch
            {
                // A 0 here makes GetMemInfo show "0MB" for the available part; the threshold
                // checks do not call this method.
                return 0;
            }
        }

        /// <summary>
        /// Returns the total amount of physical memory available from the system
        /// </summary>
        /// <remarks>
        /// Uses Microsoft.VisualBasic.Devices.ComputerInfo
        /// </remarks>
        /// <returns>Total physical memory in MB</returns>
        public int GetTotalMBytes()
        {
            // Same pattern as GetAvailableMBytes: any failure is turned into a result of 0 rather
            // than an exception.
            try
            {
                //Ergebniswert initialisieren
                int myMBytes = 0;

                //RAM-Wert ermitteln anhand Microsoft.VisualBasic.Devices.ComputerInfo
                ComputerInfo myComputerInfo = new ComputerInfo();
                // For example, 8,589,934,592 total bytes gives 8192 MB. ComputerInfo's total is
                // the memory Windows reports as usable, which GetLongInfo describes as RAM minus
                // video RAM and similar reservations.
                myMBytes = Convert.ToInt32(Math.Round(myComputerInfo.TotalPhysicalMemory / 1048576.0, 0));

                //Ergebnis zurückgeben
                return myMBytes;
            }
            catch
            {
                // 0 is below both the 1960 and 4096 MB limits, so a failed read makes
                // IsInsufficientConfig and IsLowConfig return true.
                return 0;
            }
        }

        /// <summary>
        /// Returns the number of processor cores from the system
        /// </summary>
        /// <returns></returns>
        public int GetNoOfCores()
        {
            // Environment.ProcessorCount counts logical processors, so a two-core CPU with
            // hyper-threading reports 4. No try/catch is needed here.
            return Environment.ProcessorCount;
        }

        /// <summary>
        /// Returns both, the amount of free MB RAM and the total amount of physical memory in one single string
        /// </summary>
        /// <returns>String with AvailablePhysicalMemory/TotalPhysicalMemory in MB</returns>
        public string GetMemInfo()
        {
            // Each of the two getters creates its own ComputerInfo, so the two numbers come from
            // separate reads. Example result: "3120MB/8192MB"; if a read fails, that side shows
            // "0MB".
            return string.Format("{0}MB/{1}MB", GetAvailableMBytes(), GetTotalMBytes());
        }

        /// <summary>
        /// Determines whether the system is running insufficient configuration (less than 2GB RAM or less than 2 cores)
        /// </summary>
        /// <returns></returns>
        public bool IsInsufficientConfig()
        {
            // insufficient: 2GB RAM
            return (this.GetTotalMBytes() < 1960 || this.GetNoOfCores() < 2);
        }

        /// <summary>
        /// Determines whether the system is running a low-end configuration (less than 4GB RAM, less than 2 cores or lower than Windows 8)
        /// </summary>
        /// <returns></returns>
        public bool IsLowConfig()
        {
            //low: 4GB RAM, Windows 8
            return (this.GetTotalMBytes() < 4096 || this.GetNoOfCores() < 2 || !IsWindows8OrGreater());
        }
        #endregion

        #region Long/Short Info
        /// <summary>
        /// Returns a string with useful infos on the hardware and operating system
        /// </summary>
        /// <remarks>
        /// Use this string e.g. for logging
        /// </remarks>
        /// <returns>A string with info on available physical memory (MB), total number of physical memory (MB) and number of processor cores</returns>
        public string GetLongInfo()
        {
            //Objekt für Überprüfungen
            Microsoft.VisualBasic.Devices.ComputerInfo myComputerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();

            //System-RAM ermitteln
            int myTotalMBytes = Convert.ToInt32(Math.Round(myComputerInfo.TotalPhysicalMemory / 1048576.0, 0));
            // Unlike GetAvailableMBytes and GetTotalMBytes, these values are computed inline
            // without a try/catch, so an exception from ComputerInfo reaches the caller of
            // GetLongInfo. Note that the format string uses index {6} (UI language) before
            // {2}..{5}, so the argument order does not match the order in the text.
            int myMBytes = Convert.ToInt32(Math.Round(myComputerInfo.AvailablePhysicalMemory / 1048576.0, 0));

            //ermittelte Infos als String speichern
            string myResult = string.Format("Betriebssystem\n  {0}, {1}\n  Sprache: {6}\nArbeitsspeicher\n  Gesamt: {2:n0}MB (RAM abzgl. Video-RAM etc.)\n  Verfügbar: {3:n0}MB\nAnzahl Prozessorkerne: {4}\nWindows DPI: {5}\nWindows Remote Desktop: "
                    , myComputerInfo.OSFullName, myComputerInfo.OSVersion, myTotalMBytes, myMBytes, Environment.ProcessorCount, AppDefaults.Instance.DPI, myComputerInfo.InstalledUICulture.DisplayName);
            // The format string ends with the label "Windows Remote Desktop: ", so "ja" or "nein"
            // completes that line. After this, warnings are appended based on total memory: below
            // 2048 MB gets the "zu wenig" text, 2048–4095 MB the milder "wenig" text, and 4096 MB
            // or more gets none. With 2000 MB, for example, the stronger warning appears here even
            // though IsInsufficientConfig (limit 1960) returns false.
            if (AppDefaults.Instance.IsRDPSession)
                myResult += "ja";
            else
                myResult += "nein";

            //zu wenig Arbeitsspeicher?
            if (myTotalMBytes < 2048)
                myResult += "\n\nACHTUNG: Es ist zu wenig Arbeitsspeicher installiert.\nEmpfehlung: 4GB (4.096MB).";
            else if (myTotalMBytes < 4096)
                myResult += "\n\nACHTUNG: Es ist wenig Arbeitsspeicher installiert.\nEmpfehlung: 4GB (4.096MB).";

            //einfacher prozessorkern?
            if (Environment.ProcessorCount < 2)
                myResult += "\n\nACHTUNG: Es steht nur ein Prozezzorkern zur Verfügung.\nEmpfehlung: 2 oder mehr Kerne.";

            //windows 7?
            if (!this.IsWindows8OrGreater())
                myResult += "\n\nHINWEIS: Es wird die Verwendung von Windows 8 oder höher empfohlen, idealerweise Windows 10.";

            //Rückgabewert
            return myResult;
        }

        /// <summary>
        /// Returns a string with available hardware and operating system information
        /// </summary>
        /// <returns>OS architecture, physical and virtual memory, available physical and virtual memory, no. of cores</returns>
        public string GetInfo()
        {
            // A fresh ComputerInfo is read on each call, and there is no try/catch, so failures
            // propagate to the caller.
            Microsoft.VisualBasic.Devices.ComputerInfo myComputerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
            // Memory values here are raw bytes, not MB, and {n0} adds the current culture's group
            // separators; for example, 8589934592 prints as "8,589,934,592" under en-US. The RDP
            // flag prints as True/False, and the DPI value comes from AppDefaults.Instance.
            return string.Format("{0}, {1}, {2}, {3} - Total phys/virt mem: {4:n0}/{5:n0} - Available phys/virt mem: {6:n0}/{7:n0} - No of cores: {8} - Windows DPI: {9} - RDP session: {10}", 
                myComputerInfo.OSFullName, myComputerInfo.OSVersion, myComputerInfo.OSPlatform, myComputerInfo.InstalledUICulture.DisplayName, myComputerInfo.TotalPhysicalMemory, myComputerInfo.TotalVirtualMemory, myComputerInfo.AvailablePhysicalMemory, myComputerInfo.AvailableVirtualMemory, Environment.ProcessorCount, AppDefaults.Instance.DPI, AppDefaults.Instance.IsRDPSession);
        }
        #endregion

        #region OS info
        /// <summary>
        /// Determines whether the installed OS is Windows 8 or higher
        /// </summary>
        /// <returns>True/false; TRUE is returned if the version is >= 6.2 or 10+; returns FALSE if not Windows 8</returns>
        public bool IsWindows8OrGreater()
        {
            // Windows reports 6.1 for Windows 7, 6.2 for Windows 8, 6.3 for Windows 8.1 and 10.0
            // for Windows 10 and later; the method compares major and minor parts against these.
            int _OSMajorVersion = Environment.OSVersion.Version.Major;
            // The minor part only matters when the major version is below 10; for major 10 it is
            // never checked.
            int _OSMinorVersion = Environment.OSVersion.Version.Minor;

            //if version is < Windows 10
            if (_OSMajorVersion < 10)
                //if version is less than Windows 8.1 (6.3)
                if (_OSMajorVersion < 6 || _OSMinorVersion < 3)
                    //TRUE for Windows 8 (6.2), FALSE for older versions
                    return (_OSMajorVersion >= 6) && (_OSMinorVersion >= 2);

            //..otherwise return TRUE
            return true;
        }

        /// <summary>
        /// Determines whether the installed OS is Windows 10 or higher
        /// </summary>
        /// <returns>True/false; TRUE is returned if the version is >= 10.0; returns FALSE if not Windows 10</returns>
        public bool IsWindows10OrGreater()
        {
            // Only the major number is checked, so 10.0 and any higher major version return true,
            // while 6.x returns false.
            int _OSMajorVersion = Environment.OSVersion.Version.Major;
            // Unlike IsWindows8OrGreater, nothing in this class calls this method.
            return (_OSMajorVersion >= 10);
        }
        #endregion

        #region ArcGIS
        /// <summary>
        /// Builds a text dump of every sublayer and table exposed by the map's dynamic and tiled
        /// map service layers. Layers of any other type add nothing. Each matching layer's details
        /// are awaited one after another in the map's layer order, and an exception from
        /// GetAllDetailsAsync ends the whole call with no partial result. A map without matching
        /// layers gives an empty string, not the placeholder text.
        /// </summary>
        public async Task<string> GetAllLayersServiceInfoAsync(Map map)
        {
            // A null map returns a readable placeholder instead of throwing, so callers can log
            // the result as-is.
            if (map == null) return "[no layer metadata found]";

            // Reads the live layer collection of the map; the foreach below walks it across the
            // awaits.
            LayerCollection myLayerCollection = map.Layers;
            // One builder gathers the blocks of all services; GetMetadata appends to it and
            // returns the same instance.
            StringBuilder myStringBuilder_FeatureServiceLayerInfo = new StringBuilder();
            // Every layer is visited; only the type checks below decide whether it produces
            // output.
            foreach (var onelayer in myLayerCollection)
            {
                // Both lists are reset for each layer, so a layer of another type never reuses the
                // previous layer's sublayers or tables.
                IReadOnlyList<FeatureServiceLayerInfo> layers = null;
                IReadOnlyList<FeatureServiceLayerInfo> tables = null;
                // Checks for a dynamic map service layer; its details come from the service via
                // GetAllDetailsAsync.
                if (onelayer is ArcGISDynamicMapServiceLayer)
                {
                    // Awaits the service's combined details; the result holds separate Layers and
                    // Tables lists.
                    var allLayersAndTablesInfo = await ((ArcGISDynamicMapServiceLayer)onelayer).GetAllDetailsAsync();
                    layers = allLayersAndTablesInfo.Layers;
                    tables = allLayersAndTablesInfo.Tables;
                }

                // A separate if rather than else; whichever branch matches fills the two lists.
                if (onelayer is ArcGISTiledMapServiceLayer)
                {
                    // Same request as in the dynamic branch, issued for a tiled map service layer.
                    var allLayersAndTablesInfo = await ((ArcGISTiledMapServiceLayer)onelayer).GetAllDetailsAsync();
                    layers = allLayersAndTablesInfo.Layers;
                    tables = allLayersAndTablesInfo.Tables;
                }

                // Either list may be null when no branch matched or the service returned none;
                // only non-null lists are written.
                if (layers != null)
                {
                    // Sublayers are written first, in the order the service returned them.
                    for (int a = 0; a < layers.Count; a++)
                    {
                        FeatureServiceLayerInfo myFeatureServiceLayerInfo = layers[a];
                        // Appends one block per sublayer; the returned builder is the same object
                        // and is ignored here.
                        GetMetadata(myFeatureServiceLayerInfo, myStringBuilder_FeatureServiceLayerInfo);
                    }
                }

                // Tables follow all sublayers of the same service, so each service's output reads
                // layers then tables.
                if (tables != null)
                {
                    for (int a = 0; a < tables.Count; a++)
                    {
                        FeatureServiceLayerInfo myFeatureServiceLayerInfo = tables[a];
                        // Tables use the same FeatureServiceLayerInfo block format as sublayers,
                        // so they look alike in the output.
                        GetMetadata(myFeatureServiceLayerInfo, myStringBuilder_FeatureServiceLayerInfo);
                    }
                }
            }

            // Empty string when no matching layer contributed any sublayer or table.
            return myStringBuilder_FeatureServiceLayerInfo.ToString();
        }

        /// <summary>
        /// Appends one block for a single layer or table: one "Label: value" line per property in a
        /// fixed order, then a blank line, a line of asterisks and another blank line. Properties
        /// that may be null are checked and printed as "[Nothing/null]". Name, DisplayField and the
        /// unchecked value properties are used directly, so a null Name or DisplayField ends the
        /// call with an exception. The same builder it was given is returned, which allows
        /// chaining.
        /// </summary>
        public StringBuilder GetMetadata(FeatureServiceLayerInfo myFeatureServiceLayerInfo, StringBuilder myStringBuilder_FeatureServiceLayerInfo)
        {
            // Name comes first so that each block can be identified when it is read.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("Name: " + myFeatureServiceLayerInfo.Name.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("ID: " + myFeatureServiceLayerInfo.ID.ToString());
            // Boolean and numeric values print through ToString, so they show True/False and
            // culture-formatted numbers.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("AllowGeometryUpdates: " + myFeatureServiceLayerInfo.AllowGeometryUpdates.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("CanModifyLayer: " + myFeatureServiceLayerInfo.CanModifyLayer.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("CanScaleSymbols: " + myFeatureServiceLayerInfo.CanScaleSymbols.ToString());
            // Collections are printed as their count followed by each entry and a trailing space;
            // for example, two entries "Query" and "Map" give "Capabilities: 2 Query Map ". An
            // empty list gives "Capabilities: 0 ".
            if (myFeatureServiceLayerInfo.Capabilities != null)
            {
                var list = myFeatureServiceLayerInfo.Capabilities;
                string myList = "";
                foreach (var one in list)
                {
                    // String concatenation in a loop is enough here because the lists are short
                    // metadata lists.
                    myList += one.ToString() + " ";
                }
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Capabilities: " + list.Count.ToString() + " " + myList);
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Capabilities: [Nothing/null]");
            }
            // Optional text properties are null-checked so that a missing value prints the
            // placeholder instead of throwing.
            if (myFeatureServiceLayerInfo.CopyrightText != null)
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("CopyrightText: " + myFeatureServiceLayerInfo.CopyrightText.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("CopyrightText: [Nothing/null]");
            }
            // Printed without a null check, unlike the text properties around it.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("CurrentVersion: " + myFeatureServiceLayerInfo.CurrentVersion.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("DefaultVisibility: " + myFeatureServiceLayerInfo.DefaultVisibility.ToString());
            if (myFeatureServiceLayerInfo.DefinitionExpression != null)
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("DefinitionExpression: " + myFeatureServiceLayerInfo.DefinitionExpression.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("DefinitionExpression: [Nothing/null]");
            }
            if (myFeatureServiceLayerInfo.Description != null)
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Description: " + myFeatureServiceLayerInfo.Description.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Description: [Nothing/null]");
            }
            // DisplayField has no null check, so a null value throws here and the block stays
            // half-written in the builder.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("DisplayField: " + myFeatureServiceLayerInfo.DisplayField.ToString());
            // Complex objects such as DrawingInfo print through their own ToString, not field by
            // field.
            if (myFeatureServiceLayerInfo.DrawingInfo != null)
            {
                DrawingInfo x = myFeatureServiceLayerInfo.DrawingInfo;
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("DrawingInfo: " + x.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("DrawingInfo: [Nothing/null]");
            }
            // EditFieldsInfo follows the same pattern: its ToString is used when present,
            // otherwise the placeholder.
            if (myFeatureServiceLayerInfo.EditFieldsInfo != null)
            {
                EditFieldsInfo x = myFeatureServiceLayerInfo.EditFieldsInfo;
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("EditFieldsInfo: " + x.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("EditFieldsInfo: [Nothing/null]");
            }
            // The effective scales appear before the raw MaxScale and MinScale printed further
            // down, so both pairs can be compared in the output.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("EffectiveMaxScale: " + myFeatureServiceLayerInfo.EffectiveMaxScale.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("EffectiveMinScale: " + myFeatureServiceLayerInfo.EffectiveMinScale.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("EnableZDefaults: " + myFeatureServiceLayerInfo.EnableZDefaults.ToString());
            // Extent prints via Envelope.ToString when present.
            if (myFeatureServiceLayerInfo.Extent != null)
            {
                Envelope x = myFeatureServiceLayerInfo.Extent;
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Extent: " + x.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Extent: [Nothing/null]");
            }
            // Only the field names are listed, not their types or aliases; for example, "Fields: 3
            // OBJECTID NAME SHAPE ".
            if (myFeatureServiceLayerInfo.Fields != null)
            {
                var list = myFeatureServiceLayerInfo.Fields;
                string myList = "";
                foreach (var one in list)
                {
                    // Each field's Name is used as is; it is not null-checked per entry.
                    myList += one.Name + " ";
                }
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Fields: " + list.Count.ToString() + " " + myList);
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Fields: [Nothing/null]");
            }
            // Printed without a null check, like the other enum and value properties in this
            // block.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("GeometryType: " + myFeatureServiceLayerInfo.GeometryType.ToString());
            if (myFeatureServiceLayerInfo.GlobalIdField != null)
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("GlobalIdField: " + myFeatureServiceLayerInfo.GlobalIdField.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("GlobalIdField: [Nothing/null]");
            }
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("HasAttachments: " + myFeatureServiceLayerInfo.HasAttachments.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("HasLabels: " + myFeatureServiceLayerInfo.HasLabels.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("HasM: " + myFeatureServiceLayerInfo.HasM.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("HasZ: " + myFeatureServiceLayerInfo.HasZ.ToString());

            // Printed directly through ToString, without a null check.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("HtmlPopupType: " + myFeatureServiceLayerInfo.HtmlPopupType.ToString());

            myStringBuilder_FeatureServiceLayerInfo.AppendLine("IsDataVersioned: " + myFeatureServiceLayerInfo.IsDataVersioned.ToString());
            // The service's limit on records per query, printed as a number.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("MaxRecordCount: " + myFeatureServiceLayerInfo.MaxRecordCount.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("MaxScale: " + myFeatureServiceLayerInfo.MaxScale.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("MinScale: " + myFeatureServiceLayerInfo.MinScale.ToString());
            // Field names used for identity (ObjectIdField, GlobalIdField, TypeIdField) each have
            // their own null check.
            if (myFeatureServiceLayerInfo.ObjectIdField != null)
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("ObjectIdField: " + myFeatureServiceLayerInfo.ObjectIdField.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("ObjectIdField: [Nothing/null]");
            }
            // OwnershipBasedAccessControl prints through its own ToString when present.
            if (myFeatureServiceLayerInfo.OwnershipBasedAccessControl != null)
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("OwnershipBasedAccessControl: " + myFeatureServiceLayerInfo.OwnershipBasedAccessControl.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("OwnershipBasedAccessControl: [Nothing/null]");
            }

            // Only the parent's name is shown, not its other properties; a root layer prints the
            // placeholder.
            if (myFeatureServiceLayerInfo.ParentLayer != null)
            {
                LayerServiceInfo x = myFeatureServiceLayerInfo.ParentLayer;
                // The parent's Name is not null-checked.
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("ParentLayer: " + x.Name.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("ParentLayer: [Nothing/null]");
            }

            // Relationship entries are listed by name only, with a count prefix like the other
            // lists.
            if (myFeatureServiceLayerInfo.Relationships != null)
            {
                var list = myFeatureServiceLayerInfo.Relationships;
                string myList = "";
                foreach (var one in list)
                {
                    myList += one.Name + " ";
                }
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Relationships: " + list.Count.ToString() + " " + myList);
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Relationships: [Nothing/null]");
            }

            // Sublayers are listed by name; their own details are not expanded inside this block.
            if (myFeatureServiceLayerInfo.SubLayers != null)
            {
                var list = myFeatureServiceLayerInfo.SubLayers;
                string myList = "";
                foreach (var one in list)
                {
                    myList += one.Name + " ";
                }
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("SubLayers: " + list.Count.ToString() + " " + myList);
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("SubLayers: [Nothing/null]");
            }

            // The capability flags below are printed straight as True/False.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("SupportsAdvancedQueries: " + myFeatureServiceLayerInfo.SupportsAdvancedQueries.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("SupportsDisconnectedEditing: " + myFeatureServiceLayerInfo.SupportsDisconnectedEditing.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("SupportsRollbackOnFailureParameter: " + myFeatureServiceLayerInfo.SupportsRollbackOnFailureParameter.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("SupportsStatistics: " + myFeatureServiceLayerInfo.SupportsStatistics.ToString());
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("SyncCanReturnChanges: " + myFeatureServiceLayerInfo.SyncCanReturnChanges.ToString());
            // Templates are listed by name only.
            if (myFeatureServiceLayerInfo.Templates != null)
            {
                var list = myFeatureServiceLayerInfo.Templates;
                string myList = "";
                foreach (var one in list)
                {
                    myList += one.Name + " ";
                }
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Templates: " + list.Count.ToString() + " " + myList);
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Templates: [Nothing/null]");
            }

            // Only the TimeExtent of the time info is printed; other TimeInfo properties are left
            // out.
            if (myFeatureServiceLayerInfo.TimeInfo != null)
            {
                TimeInfo x = myFeatureServiceLayerInfo.TimeInfo;
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("TimeInfo: " + x.TimeExtent.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("TimeInfo: [Nothing/null]");
            }
            // Printed through ToString without a null check.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("Type: " + myFeatureServiceLayerInfo.Type.ToString());
            if (myFeatureServiceLayerInfo.TypeIdField != null)
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("TypeIdField: " + myFeatureServiceLayerInfo.TypeIdField.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("TypeIdField: [Nothing/null]");
            }
            // Types are listed by name only, with a count prefix.
            if (myFeatureServiceLayerInfo.Types != null)
            {
                var list = myFeatureServiceLayerInfo.Types;
                string myList = "";
                foreach (var one in list)
                {
                    myList += one.Name + " ";
                }
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Types: " + list.Count.ToString() + " " + myList);
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("Types: [Nothing/null]");
            }
            // ZDefault is null-checked like the reference properties and prints the placeholder
            // when absent.
            if (myFeatureServiceLayerInfo.ZDefault != null)
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("ZDefault: " + myFeatureServiceLayerInfo.ZDefault.ToString());
            }
            else
            {
                myStringBuilder_FeatureServiceLayerInfo.AppendLine("ZDefault: [Nothing/null]");
            }

            // The blank line, asterisk line and blank line close each block so that successive
            // layers and tables stay visually separate in the shared builder.
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("");
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("****************************************************************");
            myStringBuilder_FeatureServiceLayerInfo.AppendLine("");

            // Returns the caller's builder, not a copy.
            return myStringBuilder_FeatureServiceLayerInfo;

        }

        /// <summary>
        /// Dumps the service-level metadata of each dynamic or tiled map service layer in the map.
        /// Unlike GetAllLayersServiceInfoAsync, it reads the ServiceInfo already held by each layer
        /// and sends no request. It contains no await, so it runs to completion on the calling
        /// thread and returns an already finished task.
        /// </summary>
        public async Task<string> GetMapServiceInfoAsync(Map map)
        {
            // A null map gives a placeholder text rather than an exception.
            if (map == null) return "[no map metadata found]";

            LayerCollection myLayerCollection = map.Layers;
            StringBuilder myStringBuilder_MapServiceLayerInfo = new StringBuilder();
            foreach (var onelayer in myLayerCollection)
            {
                // Reset for each layer, so other layer types leave it null and are skipped.
                MapServiceInfo myMapServiceInfo = null;

                if (onelayer is ArcGISDynamicMapServiceLayer)
                {
                    // Uses the service info already held by the layer; if it has not been loaded,
                    // this is null and the layer adds nothing.
                    myMapServiceInfo = ((ArcGISDynamicMapServiceLayer)onelayer).ServiceInfo;
                }

                // A separate if, like in GetAllLayersServiceInfoAsync; a tiled layer's ServiceInfo
                // is read the same way.
                if (onelayer is ArcGISTiledMapServiceLayer)
                {
                    myMapServiceInfo = ((ArcGISTiledMapServiceLayer)onelayer).ServiceInfo;
                }

                // Layers without service info are skipped silently; they leave no placeholder in
                // the output.
                if (myMapServiceInfo != null)
                {
                    // Appends one block per service to the shared builder; the returned reference
                    // is ignored.
                    GetMetadata2(myMapServiceInfo, myStringBuilder_MapServiceLayerInfo);
                }
            }

            // Empty string when no layer had service info.
            return myStringBuilder_MapServiceLayerInfo.ToString();
        }

        /// <summary>
        /// Appends one block for a map service in a fixed order, ending with the same
        /// blank/asterisk/blank separator as GetMetadata. Nested DocumentInfo values and the
        /// service's layer list are expanded line by line, with "DocumentInfo." and
        /// "LayerServiceInfo." prefixes. MapName, ServiceDescription and the DocumentInfo text
        /// fields are used without null checks, so a null in any of them throws partway through the
        /// block. The same builder it was given is returned.
        /// </summary>
        public StringBuilder GetMetadata2(MapServiceInfo myMapServiceInfo, StringBuilder myStringBuilder_MapServiceInfo)
        {
            // MapName is the first line of each block and is not null-checked.
            myStringBuilder_MapServiceInfo.AppendLine("MapName: " + myMapServiceInfo.MapName.ToString());

            // Capabilities print as a count followed by the entries, the same format as in
            // GetMetadata.
            if (myMapServiceInfo.Capabilities != null)
            {
                var list = myMapServiceInfo.Capabilities;
                string myList = "";
                foreach (var one in list)
                {
                    myList += one.ToString() + " ";
                }
                myStringBuilder_MapServiceInfo.AppendLine("Capabilities: " + list.Count.ToString() + " " + myList);
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("Capabilities: [Nothing/null]");
            }
            if (myMapServiceInfo.CopyrightText != null)
            {
                myStringBuilder_MapServiceInfo.AppendLine("CopyrightText: " + myMapServiceInfo.CopyrightText.ToString());
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("CopyrightText: [Nothing/null]");
            }
            myStringBuilder_MapServiceInfo.AppendLine("CurrentVersion: " + myMapServiceInfo.CurrentVersion.ToString());
            // Description is null-checked in the same way.
            if (myMapServiceInfo.Description != null)
            {
                myStringBuilder_MapServiceInfo.AppendLine("Description: " + myMapServiceInfo.Description.ToString());
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("Description: [Nothing/null]");
            }

            // When DocumentInfo exists, a "[DETAILS]" header line is followed by one prefixed line
            // for each of its properties.
            if (myMapServiceInfo.DocumentInfo != null)
            {
                DocumentInfo x = myMapServiceInfo.DocumentInfo;
                myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo: [DETAILS]");

                // Only the two antialiasing modes are null-checked inside DocumentInfo.
                if (x.AntialiasingMode != null)
                {
                    myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo.AntialiasingMode: " + x.AntialiasingMode.ToString());
                }
                else
                {
                    myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo.AntialiasingMode: [Nothing/null]");
                }

                // Author, Category, Comments, Keywords and Subject are not null-checked, so any of
                // them being null throws here.
                myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo.Author: " + x.Author.ToString());
                myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo.Category: " + x.Category.ToString());
                myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo.Comments: " + x.Comments.ToString());
                myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo.Keywords: " + x.Keywords.ToString());
                myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo.Subject: " + x.Subject.ToString());
                if (x.TextAntialiasingMode != null)
                {
                    myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo.TextAntialiasingMode: " + x.TextAntialiasingMode.ToString());
                }
                else
                {
                    myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo.TextAntialiasingMode: [Nothing/null]");
                }
                // Title is likewise used without a null check.
                myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo.Title: " + x.Title.ToString());
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("DocumentInfo: [Nothing/null]");
            }
            // Printed directly as True/False.
            myStringBuilder_MapServiceInfo.AppendLine("ExportTilesAllowed: " + myMapServiceInfo.ExportTilesAllowed.ToString());
            // Both extents print via Envelope.ToString; each has its own null check.
            if (myMapServiceInfo.FullExtent != null)
            {
                Envelope x = myMapServiceInfo.FullExtent;
                myStringBuilder_MapServiceInfo.AppendLine("FullExtent: " + x.ToString());
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("FullExtent: [Nothing/null]");
            }
            if (myMapServiceInfo.InitialExtent != null)
            {
                Envelope x = myMapServiceInfo.InitialExtent;
                myStringBuilder_MapServiceInfo.AppendLine("InitialExtent: " + x.ToString());
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("InitialExtent: [Nothing/null]");
            }
            // Each service layer adds six lines (DefaultVisibility, ID, MaxScale, MinScale, Name,
            // SubLayerIds) after a count line; for example, three layers give 1 + 18 lines. When
            // the list is null, the placeholder line is labeled "LayerServiceInfo" rather than
            // "Layers".
            if (myMapServiceInfo.Layers != null)
            {
                var mylist = myMapServiceInfo.Layers;
                myStringBuilder_MapServiceInfo.AppendLine("Layers: [COUNT/DETAILS] " + mylist.Count.ToString());
                foreach (var one in mylist)
                {
                    myStringBuilder_MapServiceInfo.AppendLine("LayerServiceInfo.DefaultVisibility: " + one.DefaultVisibility.ToString());
                    myStringBuilder_MapServiceInfo.AppendLine("LayerServiceInfo.ID: " + one.ID.ToString());
                    myStringBuilder_MapServiceInfo.AppendLine("LayerServiceInfo.MaxScale: " + one.MaxScale.ToString());
                    myStringBuilder_MapServiceInfo.AppendLine("LayerServiceInfo.MinScale: " + one.MinScale.ToString());
                    // The layer's Name is not null-checked.
                    myStringBuilder_MapServiceInfo.AppendLine("LayerServiceInfo.Name: " + one.Name.ToString());
                    if (one.SubLayerIds != null)
                    {
                        // The SubLayerIds collection prints through its own ToString, not entry by
                        // entry.
                        myStringBuilder_MapServiceInfo.AppendLine("LayerServiceInfo.SubLayerIds: " + one.SubLayerIds.ToString());
                    }
                    else
                    {
                        myStringBuilder_MapServiceInfo.AppendLine("LayerServiceInfo.SubLayerIds: [Nothing/null]");
                    }
                }
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("LayerServiceInfo: [Nothing/null]");
            }
            // The image size limits and the record and scale values print as numbers without null
            // checks.
            myStringBuilder_MapServiceInfo.AppendLine("MaxImageHeight: " + myMapServiceInfo.MaxImageHeight.ToString());
            myStringBuilder_MapServiceInfo.AppendLine("MaxImageWidth: " + myMapServiceInfo.MaxImageWidth.ToString());
            myStringBuilder_MapServiceInfo.AppendLine("MaxRecordCount: " + myMapServiceInfo.MaxRecordCount.ToString());
            myStringBuilder_MapServiceInfo.AppendLine("MaxScale: " + myMapServiceInfo.MaxScale.ToString());
            myStringBuilder_MapServiceInfo.AppendLine("MinScale: " + myMapServiceInfo.MinScale.ToString());
            // ServiceDescription is not null-checked.
            myStringBuilder_MapServiceInfo.AppendLine("ServiceDescription: " + myMapServiceInfo.ServiceDescription.ToString());
            // SpatialReference prints via its own ToString when present.
            if (myMapServiceInfo.SpatialReference != null)
            {
                SpatialReference x = myMapServiceInfo.SpatialReference;
                myStringBuilder_MapServiceInfo.AppendLine("SpatialReference: " + x.ToString());
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("SpatialReference: [Nothing/null]");
            }

            // Supported image formats print as a count followed by each entry's ToString.
            if (myMapServiceInfo.SupportedImageFormatTypes != null)
            {
                var list = myMapServiceInfo.SupportedImageFormatTypes;
                string myList = "";
                foreach (var one in list)
                {
                    myList += one.ToString() + " ";
                }
                myStringBuilder_MapServiceInfo.AppendLine("SupportedImageFormatTypes: " + list.Count.ToString() + " " + myList);
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("SupportedImageFormatTypes: [Nothing/null]");
            }

            // Printed directly as True/False.
            myStringBuilder_MapServiceInfo.AppendLine("SupportsDynamicLayers: " + myMapServiceInfo.SupportsDynamicLayers.ToString());

            // Each table prints its Name followed by the same Name in parentheses; for example,
            // one table "Parcels" gives "Tables: 1 Parcels(Parcels) ".
            if (myMapServiceInfo.Tables != null)
            {
                var list = myMapServiceInfo.Tables;
                string myList = "";
                foreach (var one in list)
                {
                    myList += one.Name.ToString() + "(" + one.Name.ToString() + ") ";
                }
                myStringBuilder_MapServiceInfo.AppendLine("Tables: " + list.Count.ToString() + " " + myList);
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("Tables: [Nothing/null]");
            }

            // Only the tile format is printed from TileInfo, not the levels or origin.
            if (myMapServiceInfo.TileInfo != null)
            {
                TileInfo x = myMapServiceInfo.TileInfo;
                myStringBuilder_MapServiceInfo.AppendLine("TileInfo: " + x.Format.ToString());
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("TileInfo: [Nothing/null]");
            }
            // Tile servers print as a count followed by each entry's ToString.
            if (myMapServiceInfo.TileServers != null)
            {
                var list = myMapServiceInfo.TileServers;
                string myList = "";
                foreach (var one in list)
                {
                    myList += one.ToString() + " ";
                }
                myStringBuilder_MapServiceInfo.AppendLine("TileServers: " + list.Count.ToString() + " " + myList);
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("TileServers: [Nothing/null]");
            }
            // As in GetMetadata, only the TimeExtent is shown.
            if (myMapServiceInfo.TimeInfo != null)
            {
                TimeInfo x = myMapServiceInfo.TimeInfo;
                myStringBuilder_MapServiceInfo.AppendLine("TimeInfo: " + x.TimeExtent.ToString());
            }
            else
            {
                myStringBuilder_MapServiceInfo.AppendLine("TimeInfo: [Nothing/null]");
            }
            // Printed without a null check.
            myStringBuilder_MapServiceInfo.AppendLine("Units: " + myMapServiceInfo.Units.ToString());

            // Same closing separator as GetMetadata, so blocks from both methods look alike when
            // combined in one log.
            myStringBuilder_MapServiceInfo.AppendLine("");
            myStringBuilder_MapServiceInfo.AppendLine("****************************************************************");
            myStringBuilder_MapServiceInfo.AppendLine("");

            // Returns the caller's builder, not a copy.
            return myStringBuilder_MapServiceInfo;
        }
#endregion
    }
}
