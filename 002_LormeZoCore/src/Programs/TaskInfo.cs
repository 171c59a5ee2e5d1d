/*
 * Holds one scheduled task's details and derives flags from its text fields: a full path, whether
 * it lies under the \Microsoft\ folder, whether its trigger text names a logon or boot trigger,
 * and whether it is enabled.
 */
using System;
using System.Collections.Generic;

namespace LormeZo.Core.Programs
{
        /// <summary>
        /// A scheduled task relevant to persistence analysis.
        /// </summary>
        public sealed class TaskInfo
        {
            public string TaskPath { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Name is appended with no separator, so a TaskPath without a trailing backslash runs
            /// straight into the name; a null TaskPath gives "\Name".
            /// </summary>
            public string FullPath { get { return (TaskPath ?? @"\") + Name; } }
            public List<string> Executables { get; set; } = new List<string>();
            public string Arguments { get; set; }
            public string State { get; set; }
            public string Triggers { get; set; }
            public string Author { get; set; }
            public bool IsMicrosoft { get { return (TaskPath ?? "").StartsWith(@"\Microsoft\", StringComparison.OrdinalIgnoreCase); } }
            public bool HasLogonOrBootTrigger
            {
                get
                {
                    return (Triggers ?? "").IndexOf("Logon", StringComparison.OrdinalIgnoreCase) >= 0
                        || (Triggers ?? "").IndexOf("Boot", StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }
            /// <summary>
            /// Any State other than "Disabled", null included, counts as enabled.
            /// </summary>
            public bool Enabled { get { return !string.Equals(State, "Disabled", StringComparison.OrdinalIgnoreCase); } }
        }
    }
