/*
 * Turns the text output of the admin tool into a TibcoAdministrationData that holds dictionaries
 * of queues, connections and consumers. ParseStream splits the stream into lines and passes each
 * to ParseLine. ParseLine switches section on a "Command: show ..." line and otherwise sends the
 * line to the row parser of the current section. The first non-empty line of a section is taken as
 * its header: GenerateOffset measures each named column's start and width from it into a
 * per-section table, and GetColumnValue cuts later rows at those fixed positions. Before any
 * section starts, a line containing "error=N" stops parsing with an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TibcoQueueMonitor.Entities;
using System.IO;

namespace TibcoQueueMonitor.TibcoAdminManagers
{
    public static class TibcoAdminDataParser
    {
        /// <summary>
        /// Reads one character at a time so that \r, \n and \r\n each end a line.
        /// </summary>
        public static TibcoAdministrationData ParseStream(StreamReader sr)
        {
            StringBuilder streamLine = new StringBuilder();
            ParseMode currentParseMode = ParseMode.None;
            // One column table per section, filled from that section's header row. A command
            // appearing twice in one stream makes Add throw, because its section is already
            // present.
            Dictionary<ParseMode, Dictionary<string, ColumnOffset>> offsetIndex = new Dictionary<ParseMode,Dictionary<string,ColumnOffset>>();
            TibcoAdministrationData output = new TibcoAdministrationData();

            while (!sr.EndOfStream)
            {
                char currentChar = (char)sr.Read();
                switch (currentChar)
                {
                    case '\n':
                    case '\r':
                        // Swallows a \n that follows a break character, which joins \r\n into one
                        // break. It also swallows the second of two \n characters, but the blank
                        // line lost there would be skipped anyway.
                        if (sr.Peek() == '\n') sr.Read();
                        ParseLine(ref currentParseMode, ref offsetIndex, streamLine, ref output);
                        // Cleared after each line so the buffer holds only the next one.
                        streamLine.Remove(0, streamLine.Length);
                        break;
                    default:
                        streamLine.Append(currentChar);
                        break;
                }
            }
            // A last line with no trailing newline.
            ParseLine(ref currentParseMode, ref offsetIndex, streamLine, ref output);

            return output;
        }

        /// <summary>
        /// Empty lines are ignored. A line must equal a command string exactly to switch section,
        /// and that command line returns at once without reaching a row parser.
        /// </summary>
        private static void ParseLine(ref ParseMode currentParseMode, ref Dictionary<ParseMode, Dictionary<string, ColumnOffset>> offsetIndex, StringBuilder sb, ref TibcoAdministrationData data)
        {
            if (sb.Length > 0)
            {
                switch (sb.ToString())
                {
                    case "Command: show queues":
                        currentParseMode = ParseMode.Queues;
                        offsetIndex.Add(currentParseMode, new Dictionary<string, ColumnOffset>());
                        return;
                    case "Command: show connections":
                        currentParseMode = ParseMode.Connections;
                        offsetIndex.Add(currentParseMode, new Dictionary<string, ColumnOffset>());
                        return;
                    case "Command: show consumers":
                        currentParseMode = ParseMode.Consumers;
                        offsetIndex.Add(currentParseMode, new Dictionary<string, ColumnOffset>());
                        return;
                }

                switch (currentParseMode)
                {
                    case ParseMode.None:
                        // A line containing "error=12" yields the match "error=12", and the number
                        // 12 goes into the exception.
                        if (Regex.IsMatch(sb.ToString(), "error=\\d+"))
                        {
                            string errorStr = Regex.Match(sb.ToString(), "error=\\d+").Value;
                            int errorNum = int.Parse(Regex.Match(errorStr, "\\d+").Value);
                            throw new TibcoAdminConnectionException(sb.ToString(), errorNum);
                        }
                        break;
                    case ParseMode.Queues:
                        // The row parsers return null for a header row or for a row they reject,
                        // and such lines add nothing.
                        TibcoQueue q = ParseQueueRow(sb, ref offsetIndex);
                        if (q != null)
                        {
                            // Duplicate queue names, connection IDs or consumer IDs throw on Add.
                            data.Queues.Add(q.QueueName, q);
                        }
                        break;
                    case ParseMode.Connections:
                        TibcoConnection c = ParseConnectionRow(sb, ref offsetIndex);
                        if (c != null)
                        {
                            data.Connections.Add(c.ConnectionID, c);
                        }
                        break;
                    case ParseMode.Consumers:
                        TibcoConsumer consumer = ParseConsumerRow(sb, ref offsetIndex);
                        if (consumer != null)
                        {
                            data.Consumers.Add(consumer.ConsumerID, consumer);
                        }
                        break;
                }
                
            }
        }

        private static TibcoQueue ParseQueueRow(StringBuilder sb, ref Dictionary<ParseMode, Dictionary<string, ColumnOffset>> offsetIndex)
        {
            // idx is the same dictionary that is stored in offsetIndex, so offsets added from the
            // header stay in place for every later row of the section.
            Dictionary<string, ColumnOffset> idx = offsetIndex[ParseMode.Queues];
            TibcoQueue output = new TibcoQueue();

            //If row was a header row, generate metadata for other rows before returning
            if (idx.Count == 0)
            {

                // If none of these names are found, idx stays empty and the next line is tried as
                // the header instead. Rcvrs and Msgs are right-justified numbers, so their width
                // is measured leftward from the end of the header.
                GenerateOffset(ref idx, sb, "Queue Name", false, ColumnType.First, 2);
                GenerateOffset(ref idx, sb, "SNFGXIBCT", false, ColumnType.Middle);
                GenerateOffset(ref idx, sb, "Rcvrs", true, ColumnType.Middle, 1);
                GenerateOffset(ref idx, sb, "Msgs", true, ColumnType.Middle);
                return null;
            }

            //Get the row values
            output.QueueName = GetColumnValue(idx, sb, "Queue Name");
            output.Receivers = int.Parse(GetColumnValue(idx, sb, "Rcvrs"));
            output.MessageCount = int.Parse(GetColumnValue(idx, sb, "Msgs"));

            //Get the total message size
            int bytePosition = idx["Msgs"].Position + idx["Msgs"].ColumnLength + 1;
            // The size text is everything from one character past the end of the Msgs column to
            // the end of the row, trimmed.
            string bytesTemp = sb.ToString().Substring(bytePosition).Trim();
            // The last two characters are the unit and the rest is the number, read with the
            // invariant culture. "12.5 Kb" gives 12.5, and "3 MB" gives 3 × 1024 = 3072.
            float size = float.Parse(bytesTemp.Substring(0, bytesTemp.Length - 2).Trim(), CultureInfo.InvariantCulture);

            switch (bytesTemp.Substring(bytesTemp.Length - 2).Trim())
            {
                case "Kb":
                    output.TotalMessageSizeKB = size;
                    break;
                case "MB":
                    output.TotalMessageSizeKB = size * 1024;
                    break;
                // Any other unit leaves TotalMessageSizeKB unset by this method.
                default:
                    break;
            }

            return output;
        }

        private static TibcoConnection ParseConnectionRow(StringBuilder sb, ref Dictionary<ParseMode, Dictionary<string, ColumnOffset>> offsetIndex)
        {
            Dictionary<string, ColumnOffset> idx = offsetIndex[ParseMode.Connections];
            TibcoConnection output = new TibcoConnection();

            if (idx.Count == 0)
            {
                // Sess and Uptime are right-justified and measured leftward from the end of their
                // headers. The other columns run from their header to just before the next header.
                GenerateOffset(ref idx, sb, "L", false, ColumnType.First);
                GenerateOffset(ref idx, sb, "ID", false, ColumnType.Middle);
                GenerateOffset(ref idx, sb, "FSXT", false, ColumnType.Middle);
                GenerateOffset(ref idx, sb, "Host", false, ColumnType.Middle);
                GenerateOffset(ref idx, sb, "User", false, ColumnType.Middle);
                GenerateOffset(ref idx, sb, "ClientID", false, ColumnType.Middle);
                GenerateOffset(ref idx, sb, "Sess", true, ColumnType.Middle);
                GenerateOffset(ref idx, sb, "Uptime", true, ColumnType.Last);

                return null;
            }


            // The L column's character is mapped to a client type name; any character other than
            // J, C or # gives "Unknown".
            switch (GetColumnValue(idx, sb, "L"))
            {
                case "J":
                    output.ClientType = "Java";
                    break;
                case "C":
                    output.ClientType = "C";
                    break;
                case "#":
                    output.ClientType = ".NET";
                    break;
                default:
                    output.ClientType = "Unknown";
                    break;
            }

            string fsxt = GetColumnValue(idx, sb, "FSXT");
            // Only the first two flag characters are read. "+" at index 0 sets FaultTolerant, and
            // "+" or "/" at index 1 sets SSLEnabled, so "+/" sets both and "-+" sets only SSL.
            output.SSLEnabled = (fsxt[1] == '+' || fsxt[1] == '/');
            output.FaultTolerant = fsxt[0] == '+';
            output.ConnectionID = GetColumnValue(idx, sb, "ID");
            output.Host = GetColumnValue(idx, sb, "Host");
            output.User = GetColumnValue(idx, sb, "User");
            output.SessionNumber = GetColumnValue(idx, sb, "Sess");
            // SetUptime converts the uptime text and gives zero for a form it does not recognise.
            output.SetUptime( GetColumnValue(idx, sb, "Uptime") );

            return output;
        }

        private static TibcoConsumer ParseConsumerRow(StringBuilder sb, ref Dictionary<ParseMode, Dictionary<string, ColumnOffset>> offsetIndex)
        {
            Dictionary<string, ColumnOffset> idx = offsetIndex[ParseMode.Consumers];
            TibcoConsumer output = new TibcoConsumer();

            // Id is the first column and is right-justified, so it spans from the start of the row
            // to the end of its header. Conn is also right-justified; the remaining columns are
            // left-justified.
            if (idx.Count == 0)
            {
                //generate column offsets
                GenerateOffset(ref idx, sb, "Id", true, ColumnType.First);
                GenerateOffset(ref idx, sb, "Conn", true, ColumnType.Middle);
                GenerateOffset(ref idx, sb, "User", false, ColumnType.Middle);
                GenerateOffset(ref idx, sb, "T", false, ColumnType.Middle);
                GenerateOffset(ref idx, sb, "Queue", false, ColumnType.Middle);

                return null;
            }
            //parse fields
            output.ConsumerID = GetColumnValue(idx, sb, "Id");
            //Check to make sure the consumer ID is a valid structure and if not return a null reference.
            int tempParser;
            if (!int.TryParse(output.ConsumerID, out tempParser))
            {
                return null;
            }
            // Active is true only when the T column reads exactly "Q".
            output.Active = GetColumnValue(idx, sb, "T") == "Q";
            output.ConnectionID = GetColumnValue(idx, sb, "Conn");
            output.User = GetColumnValue(idx, sb, "User");
            output.Queue = GetColumnValue(idx, sb, "Queue");

            return output;
        }

        /// <summary>
        /// Same as the overload below, with no extra offset.
        /// </summary>
        private static void GenerateOffset(ref Dictionary<string, ColumnOffset> offsetIndex, StringBuilder sb, string headerColumnName, bool columnIsRightJustified, ColumnType type)
        {
            GenerateOffset(ref offsetIndex, sb, headerColumnName, columnIsRightJustified, type, 0);
        }

        /// <summary>
        /// Works out where a column starts and how wide it is from its header row. Left-justified
        /// columns start at their header and run to one space before the next header.
        /// Right-justified columns end with their header and reach back to one space after the
        /// previous word. A header that is not found leaves the position at -1 and nothing is
        /// stored, so a later lookup of that name throws KeyNotFoundException.
        /// </summary>
        private static void GenerateOffset(ref Dictionary<string, ColumnOffset> offsetIndex, StringBuilder sb, string headerColumnName, bool columnIsRightJustified, ColumnType type, int customOffset)
        {
            int columnLength = -1;
            int columnPosition = -1;
            int tmpHeaderColumnPosition;

            switch (type)
            {
                case ColumnType.First:
                    if (columnIsRightJustified)
                    {
                        tmpHeaderColumnPosition = sb.ToString().IndexOf(headerColumnName);
                        if (tmpHeaderColumnPosition > -1)
                        {
                            // For "Id" found at index 1 with offset 0, the column covers positions
                            // 0 to 2, a length of 3.
                            columnPosition = customOffset;
                            columnLength = tmpHeaderColumnPosition + headerColumnName.Length - columnPosition;
                        }
                        else
                        {
                            columnPosition = -1;
                        }
                    }
                    else
                    {
                        columnLength = GetLengthToRight(sb, headerColumnName, out columnPosition, customOffset);
                    }
                    break;
                case ColumnType.Middle:
                    if (columnIsRightJustified)
                    {
                        columnLength = GetLengthToLeft(sb, headerColumnName, out columnPosition, customOffset);
                    }
                    else
                    {
                        columnLength = GetLengthToRight(sb, headerColumnName, out columnPosition, customOffset);
                    }
                    break;
                case ColumnType.Last:
                    if (columnIsRightJustified)
                    {
                        columnLength = GetLengthToLeft(sb, headerColumnName, out columnPosition, customOffset);
                    }
                    else
                    {
                        columnLength = GetLengthToRight(sb, headerColumnName, out columnPosition, customOffset);
                    }
                    break;
                default:
                    break;
            }

            ColumnOffset col = new ColumnOffset(headerColumnName, columnPosition, columnLength, columnIsRightJustified);

            if (col.Position > -1)
            {
                offsetIndex.Add(headerColumnName, col);
            }

            return;
        }

        private static int GetLengthToRight(StringBuilder line, string headerColumnName, out int columnPosition)
        {
            return GetLengthToRight(line, headerColumnName, out columnPosition, 0);
        }

        /// <summary>
        /// Matches the header, the whitespace after it and the first character of the next header,
        /// then drops two characters. For "Host      User" the match is "Host      U", 11
        /// characters long, so the width is 9. The column then runs from the start of Host to one
        /// space short of User.
        /// </summary>
        private static int GetLengthToRight(StringBuilder line, string headerColumnName, out int columnPosition, int customOffset)
        {
            int len = 0;
            columnPosition = line.ToString().IndexOf(headerColumnName);

            if (columnPosition > -1)
            {
                StringBuilder pattern = new StringBuilder();
                pattern.Append(headerColumnName);
                pattern.Append("\\s+?\\w");
                len = Regex.Match(line.ToString(), pattern.ToString()).ToString().Length - 2;
            }

            return len;
        }

        private static int GetLengthToLeft(StringBuilder line, string headerColumnName, out int columnPosition)
        {
            return GetLengthToLeft(line, headerColumnName, out columnPosition, 0);
        }

        /// <summary>
        /// Matches the last character of the preceding word, the whitespace and the header, then
        /// drops two characters and then customOffset. It sets the start so that the column ends
        /// with the header. For "x   Rcvrs" with three spaces the match is 9 long. With offset 1
        /// the width is 6, so the column starts one character left of Rcvrs and ends with it. With
        /// offset 0 the width is 7, starting one space after the x.
        /// </summary>
        private static int GetLengthToLeft(StringBuilder line, string headerColumnName, out int columnPosition, int customOffset)
        {
            int len = 0;
            columnPosition = -1;
            int headerPos = line.ToString().IndexOf(headerColumnName);

            if (headerPos > -1)
            {
                StringBuilder pattern = new StringBuilder();
                pattern.Append(@"\w\s+?");
                pattern.Append(headerColumnName);
                len = Regex.Match(line.ToString(), pattern.ToString()).ToString().Length - 2 - customOffset;

                int headerOffset = headerPos + headerColumnName.Length;
                columnPosition = (headerOffset) - (len);
            }

            return len;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the mode or the column name has no entry.
        /// </summary>
        private static int GetOffset(Dictionary<ParseMode, Dictionary<string, ColumnOffset>> offsetIndex, ParseMode currentMode, string headerColumnName)
        {
            return offsetIndex[currentMode][headerColumnName].Position;
        }

        private static string GetColumnValue(Dictionary<string, ColumnOffset> offsetIndex, StringBuilder sb, string headerColumnName)
        {
            return GetColumnValue(offsetIndex, sb, headerColumnName, false);
        }

        /// <summary>
        /// Cuts ColumnLength characters starting at Position. A row too short for that span makes
        /// StringBuilder.ToString throw ArgumentOutOfRangeException. The value is trimmed unless
        /// rawOutput is set.
        /// </summary>
        private static string GetColumnValue(Dictionary<string, ColumnOffset> offsetIndex, StringBuilder sb, string headerColumnName, bool rawOutput)
        {
            if (rawOutput)
            {
                return sb.ToString(offsetIndex[headerColumnName].Position, offsetIndex[headerColumnName].ColumnLength);
            }
            else
            {
                return sb.ToString(offsetIndex[headerColumnName].Position, offsetIndex[headerColumnName].ColumnLength).Trim();
            }
        }
    }

    #region Structures

    /// <summary>
    /// The section of the admin tool's output that the parser is reading.
    /// </summary>
    internal enum ParseMode
    {
        /// <summary>
        /// Before any command line; only error lines are looked for.
        /// </summary>
        None,
        Queues,
        Connections,
        Consumers
    }

    /// <summary>
    /// Where a column stands in its header row.
    /// </summary>
    internal enum ColumnType
    {
        First,
        Middle,
        Last
    }

    /// <summary>
    /// Start index and width of one column, measured once from a header row and applied to each
    /// data row of that section.
    /// </summary>
    internal struct ColumnOffset
    {
        public string ColumnName;
        public int Position;
        public int ColumnLength;
        public bool IsRightJustified;

        public ColumnOffset(string name, int columnPosition, int length, bool rightJustifiedHeader)
        {
            this.ColumnName = name;
            this.Position = columnPosition;
            this.ColumnLength = length;
            this.IsRightJustified = rightJustifiedHeader;
        }
    }

    #endregion
}
