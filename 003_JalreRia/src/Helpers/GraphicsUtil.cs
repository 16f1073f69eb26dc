/*
 * Static helpers for an ArcGIS Runtime map client: they build four-corner rectangle point
 * collections, read and write `Graphic` attributes while tolerating a null graphic, parse integers
 * with a fallback, add graphics to overlays in bulk, hit-test info symbols, and read a key=value
 * symbol name file. Stored tactical-symbol icon paths that no longer exist are repaired in two
 * steps. `MappingIconFileName` splits such a path below the tactical symbols root into a group
 * folder and a file name. `CurrentRelativeIconFileName` then renames the group, and for one group
 * the file too, to the current layout. The repaired path is used only if that file exists. The
 * only shared state is the class logger.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using NLog;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using JalreRia.Models;

namespace JalreRia.Helpers
{
    /// <summary>
    /// Stateless extension and utility methods; `AppLocations` and `ErrorMessage` are reached
    /// through their singletons only in the icon path mapping.
    /// </summary>
    public static class GraphicsUtil
    {
        /// <summary>
        /// NLog logger for this class, used only to trace saved icon paths that no longer exist.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        #region 图形绘制

        /// <summary>
        /// 通过起始点坐标绘制矩形 
        /// </summary>
        /// <param name="leftTopPoint"></param>
        /// <param name="rightBottomPoint"></param>
        /// <returns></returns>
        internal static PointCollection GetPointCollection(MapPoint leftTopPoint, MapPoint rightBottomPoint)
        {
            // Either point missing yields null rather than a partial collection, so callers must
            // handle a null result.
            if (leftTopPoint == null || rightBottomPoint == null)
                return null; //避免空异常
                             //经验证point中，0=左下，1=右下，2=右上，3=左上
            var points = new PointCollection()
            {
                {leftTopPoint.X, leftTopPoint.Y},
                {rightBottomPoint.X, leftTopPoint.Y},
                {rightBottomPoint.X, rightBottomPoint.Y},
                {leftTopPoint.X, rightBottomPoint.Y},
            };
            // Corners come in the order top-left, top-right, bottom-right, bottom-left relative to
            // the arguments, and the ring is not explicitly closed. Example: (0,10) and (5,0) give
            // (0,10), (5,10), (5,0), (0,0).
            return points;
        }

        #endregion

        #region Graphics Attributes

        internal static string GetGraphicAttributeNullSafe(this Graphic graphic, string attributeName)
        {
            // Defaults to an empty string, so a null graphic and a null stored value both read as
            // "".
            string ret = "";
            if (graphic != null)
            {
                var att = graphic.Attributes[attributeName];
                if (att != null)
                {
                    // Any non-string value is returned through its `ToString()` form.
                    ret = att.ToString();
                }
            }
            return ret;
        }

        internal static bool SetGraphicAttributeNullSafe(this Graphic graphic, string attributeName, string attributeValue)
        {
            // Stays false only when the graphic is null; both branches below report success.
            bool ret = false;
            if (graphic != null)
            {
                // A non-null stored value is overwritten in place, otherwise the key is added; the
                // value is always stored as a string.
                if (graphic.Attributes[attributeName] != null)
                {
                    graphic.Attributes[attributeName] = attributeValue;
                    ret = true;
                }
                else
                {
                    graphic.Attributes.Add(attributeName, attributeValue);
                    ret = true;
                }
            }
            return ret;
        }

        #endregion

        #region 基本数据类型操作

        /// <summary>
        /// 切换不了则使用预设值
        /// </summary>
        /// <param name="intText"></param>
        /// <param name="defaultInt"></param>
        /// <returns></returns>
        internal static int TryParseIntWithDefault(this string intText, int defaultInt)
        {
            // `int.TryParse` sets its out value to 0 on failure, so the initial assignment alone
            // would be lost and the default has to be restored after a failed parse. Example:
            // "abc" with default 5 returns 5, and null also returns 5.
            var theInt = defaultInt;
            if (!int.TryParse(intText, out theInt))
                theInt = defaultInt;
            return theInt;
        }

        /// <summary>
        /// 判断两者是否相近（差值小于<para>maximumDifferenceAllowed </para>）
        /// </summary>
        /// <param name="initialValue"></param>
        /// <param name="value"></param>
        /// <param name="maximumDifferenceAllowed"></param>
        /// <returns></returns>
        internal static bool IsApproximatelyEqual(double initialValue, double value, double maximumDifferenceAllowed)
        {
            // The comparison is strict, so a difference exactly equal to the tolerance is not
            // approximately equal. Example: (1.0, 1.5, 0.5) returns false.
            return Math.Abs(initialValue - value) < maximumDifferenceAllowed;

        }
        #endregion

        #region GraphicsOverlay 

        /// <summary>
        /// Appends the graphics in list order to the overlay's existing collection without clearing
        /// it.
        /// </summary>
        internal static void AddGraphicsToGraphicsOverlay(this GraphicsOverlay graphicsOverlay, List<Graphic> graphics)
        {
            graphicsOverlay.Graphics.AddRange(graphics);
        }

        #endregion

        #region TacticalSymbols

        /// <summary>
        /// 实现自动映射脚本
        /// （1）FindIcon
        ///（2）当没发现匹配文件时提示未发现该文件
        /// </summary>
        /// <returns></returns>
        internal static string MappingIconFileName(string savedIconFileName)
        {
            // An existing file is returned unchanged, so mapping happens only for paths that no
            // longer resolve.
            string ret = savedIconFileName;
            if (!File.Exists(ret))
            {
                _logger.Debug("MappingIconFileName" + " " + "savedFilePath=" + savedIconFileName);

                string path = AppLocations.Instance.GetPathToTacticalSymbols();
                // Paths outside the tactical symbols root are returned as they are. So are paths
                // no longer than the root plus one separator character, which leaves nothing to
                // map.
                if (ret.Length <= path.Length + 1 || !ret.StartsWith(path, StringComparison.OrdinalIgnoreCase))
                    return ret;
                // Skips the root and the single separator character after it, leaving "group"
                // followed by a separator and "file".
                string subname = ret.Substring(path.Length + 1);

                // Forward slash is tried first and backslash only if no slash occurs. The
                // separator found is also used to rebuild the full path below.
                string separator = "/";

                int index;
                index = subname.IndexOf(separator);
                if (index == -1)
                {
                    separator = "\\";
                    index = subname.IndexOf(separator);
                }

                // Without any separator there is no group folder, and the original path is
                // returned with no message.
                if (index > -1)
                {
                    string subnameGroup = subname.Substring(0, index);
                    // The split happens at the first separator, so any deeper subfolders stay part
                    // of the file portion.
                    string subnameFile = subname.Substring(index + 1);

                    string currentRelativeIconFileName = CurrentRelativeIconFileName(subnameGroup, subnameFile, separator);
                    string currentIconFileName = path + separator + currentRelativeIconFileName;

                    // The remapped path replaces the stored one only if it exists on disk.
                    if (File.Exists(currentIconFileName))
                    {
                        ret = currentIconFileName;
                    }
                    else
                    {
                        // Otherwise the user sees an error dialog that quotes the saved path, and
                        // the original path is still returned.
                        ErrorMessage.Instance.Show(string.Format("Der Dateipfad zum taktischen Symbol ist nicht mehr gültig. Bitte wenden Sie sich an Ihren Administrator. \n\"{0}\"", savedIconFileName), "Taktische Symbol", null, null);
                    }
                }
            }

            return ret;
        }

        internal static string CurrentRelativeIconFileName(string groupName, string fileName, string separator)
        {
            // Both parts start as given, so an unknown group passes through unchanged and the
            // result equals the input joined by the separator.
            string subnameGroup = groupName;
            string subnameFile = fileName;
            // Most cases only rename the group folder. "00 Sonstiges" alone also renames the file,
            // and the groups numbered 23 to 28 move to the new folders numbered 00 to 05.
            switch (groupName)
            {
                case "00 Sonstiges":
                    {
                        int index1 = fileName.IndexOf(" ");
                        // A file name without a space keeps both the group and the file unchanged.
                        if (index1 < 0)
                            break;
                        int index2 = fileName.LastIndexOf(".");

                        // The text before the first space picks the target folder in the switch
                        // below.
                        string subnameFile1 = fileName.Substring(0, index1);
                        // Keeps the number after the last space, padded to two digits, plus the
                        // extension. Example: "00 Abschnitt 5.png" becomes "Einsatzabschnitt 05.png".
                        string subnameFile2 = fileName.Substring(fileName.LastIndexOf(" ") + 1).PadLeft(fileName.Length - index2 + 2, '0');

                        // Prefixes other than "00" to "03" leave the group as "00 Sonstiges" and
                        // the file name as it was.
                        switch (subnameFile1)
                        {
                            case "00":
                                {
                                    subnameGroup = "00 Einsatzabschnittssymbole (gelb)";
                                    subnameFile = "Einsatzabschnitt " + subnameFile2;
                                }
                                break;
                            case "01":
                                {
                                    subnameGroup = "01 Einsatzabschnittssymbole (rot)";
                                    subnameFile = "Einsatzabschnitt " + subnameFile2;
                                }
                                break;
                            case "02":
                                {
                                    subnameGroup = "03 besondere Einsatzabschnittssymbole (gelb)";
                                    subnameFile = "besonderer Einsatzabschnitt " + subnameFile2;
                                }
                                break;
                            case "03":
                                {
                                    subnameGroup = "04 besondere Einsatzabschnittssymbole (rot)";
                                    subnameFile = "besonderer Einsatzabschnitt " + subnameFile2;
                                }
                                break;
                        }
                    }
                    break;
                case "01 Aufgaben":
                    {
                        subnameGroup = "06 Aufgaben";
                    }
                    break;
                case "02 Feuerwehr":
                    {
                        subnameGroup = "07 Feuerwehr";
                    }
                    break;
                case "03 Feuerwehr Kfz":
                    {
                        subnameGroup = "08 Feuerwehr Kfz";
                    }
                    break;
                case "04 Flughafen":
                    {
                        subnameGroup = "09 Flughafen";
                    }
                    break;
                case "05 Fuehrung":
                    {
                        subnameGroup = "10 Fuehrung";
                    }
                    break;
                case "06 Gefahren":
                    {
                        subnameGroup = "11 Gefahren";
                    }
                    break;
                case "07 Grube":
                    {
                        subnameGroup = "12 Grube";
                    }
                    break;
                case "08 Grubenwehr":
                    {
                        subnameGroup = "13 Grubenwehr";
                    }
                    break;
                case "09 Information und Kommunikation":
                    {
                        subnameGroup = "14 Information und Kommunikation";
                    }
                    break;
                case "10 Personen":
                    {
                        subnameGroup = "15 Personen";
                    }
                    break;
                case "11 Polizei":
                    {
                        subnameGroup = "16 Polizei";
                    }
                    break;
                case "12 Polizei Kfz":
                    {
                        subnameGroup = "17 Polizei Kfz";
                    }
                    break;
                case "13 Polizei Technik":
                    {
                        subnameGroup = "18 Polizei Technik";
                    }
                    break;
                case "14 Polizei Zeichen":
                    {
                        subnameGroup = "19 Polizei Zeichen";
                    }
                    break;
                case "15 Rettungsdienst":
                    {
                        subnameGroup = "20 Rettungsdienst";
                    }
                    break;
                case "16 Rettungsdienst Kfz":
                    {
                        subnameGroup = "21 Rettungsdienst Kfz";
                    }
                    break;
                case "17 Schaeden":
                    {
                        subnameGroup = "22 Schaeden";
                    }
                    break;
                case "18 THW":
                    {
                        subnameGroup = "23 THW";
                    }
                    break;
                case "19 THW Kfz":
                    {
                        subnameGroup = "24 THW Kfz";
                    }
                    break;
                case "20 Versorgung":
                    {
                        subnameGroup = "25 Versorgung";
                    }
                    break;
                case "21 Veterinaer":
                    {
                        subnameGroup = "26 Veterinaer";
                    }
                    break;
                case "22 Zeichen":
                    {
                        subnameGroup = "27 Zeichen";
                    }
                    break;
                case "23 Einsatzabschnittssymbole (gelb)":
                    {
                        subnameGroup = "00 Einsatzabschnittssymbole (gelb)";
                    }
                    break;
                case "24 Einsatzabschnittssymbole (rot)":
                    {
                        subnameGroup = "01 Einsatzabschnittssymbole (rot)";
                    }
                    break;
                case "25 Einsatzabschnittssymbole (weiss)":
                    {
                        subnameGroup = "02 Einsatzabschnittssymbole (weiss)";
                    }
                    break;
                case "26 besondere Einsatzabschnittssymbole (gelb)":
                    {
                        subnameGroup = "03 besondere Einsatzabschnittssymbole (gelb)";
                    }
                    break;
                case "27 besondere Einsatzabschnittssymbole (rot)":
                    {
                        subnameGroup = "04 besondere Einsatzabschnittssymbole (rot)";
                    }
                    break;
                case "28 besondere Einsatzabschnittssymbole (weiss)":
                    {
                        subnameGroup = "05 besondere Einsatzabschnittssymbole (weiss)";
                    }
                    break;
            }
            // The separator passed in is reused, so the relative path matches the style of the
            // stored path it came from.
            return (subnameGroup + separator + subnameFile);
        }
        #endregion

        /// <summary>
        /// 查找对应Graphic是否是图片标识
        /// </summary>
        /// <param name="mapPoint"></param>
        /// <param name="graphicsOverlay"></param>
        /// <returns></returns>
        internal static Graphic TryHitInfoSymbol(MapPoint mapPoint, GraphicsOverlay graphicsOverlay)
        {
            // The result stays null when the overlay is empty or no rectangle contains the point.
            Graphic ret = null;
            var graphics = graphicsOverlay.Graphics;
            if (graphics.Count > 0)
            {
                // Graphics are checked in collection order and the first match wins, so where
                // rectangles overlap the earlier graphic is returned.
                for (int i = 0; i < graphics.Count; i++)
                {
                    var graphic = graphics.ElementAt(i);
                    if (graphic != null)
                    {
                        // Only graphics that carry a `SymbolInRectangle` attribute take part, and
                        // they must also have an info symbol set.
                        if (graphic.Attributes["SymbolInRectangle"] != null)
                        {
                            SymbolInRectangle symbolInRectangle = (SymbolInRectangle)graphic.Attributes["SymbolInRectangle"];

                            var infoSymbol = symbolInRectangle.InfoSymbolGraphic;
                            if (infoSymbol != null)
                            {
                                // The hit test uses the extent of the rectangle graphic's
                                // geometry, not the info symbol's own geometry.
                                var env = symbolInRectangle.RectGraphic.Geometry.Extent;
                                if (WithinEnvelope(mapPoint, env))
                                {
                                    ret = infoSymbol;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        ///  (左下，右上）矩形范围验证
        /// </summary>
        /// <param name="mp"></param>
        /// <param name="envelope"></param>
        /// <returns></returns>
        internal static bool WithinEnvelope(MapPoint mp, Envelope envelope)
        {
            // Bounds are inclusive, so a point exactly on an edge or corner counts as inside.
            // Example: (5,0) is within XMin 0, XMax 5, YMin 0, YMax 10.
            if (mp.X >= envelope.XMin && mp.X <= envelope.XMax &&
                mp.Y >= envelope.YMin && mp.Y <= envelope.YMax)
            {
                return true;
            }

            return false;
        }

        internal static Dictionary<string, string> GetSymbolNameDict(string path)
        {
            // Stays null if the path has no separator or the names file does not exist.
            Dictionary<string, string> dict = null;
            // The separator style is detected from the path itself and reused to build the file
            // path next to it.
            string separator = "/";

            int index;
            index = path.IndexOf(separator);
            if (index == -1)
            {
                separator = "\\";
                index = path.IndexOf(separator);
            }

            if (index > -1)
            {
                // The names file is expected directly inside the given folder.
                string namesFilePath = string.Format("{0}{1}Names_0049.txt", path, separator);

                /* 查找对应的Names_0049.txt文件（带查找对应的Name_0049.txt文件）*/
                if (File.Exists(namesFilePath))
                {
                    // 赋名
                    List<string> list = new List<string>();
                    // Lines are read with the system default ANSI code page rather than UTF-8.
                    StreamReader sr = new StreamReader(namesFilePath, System.Text.Encoding.Default);
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        list.Add(line);
                    }
                    // Each line must contain '=' and keys must be unique: `a[1]` throws on a line
                    // without '=', and `ToDictionary` throws on a duplicate key. Text after a
                    // second '=' is dropped. Example: "abc=Name" maps "abc" to "Name".
                    dict = list.Select(l => l.Split('=')).ToDictionary(a => a[0], a => a[1]);
                }
            }
            return dict;
        }
    }
}
