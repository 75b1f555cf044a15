/*
 * One audio input device: its enumeration position and reported name.
 */
using System;

namespace CmRecord.Model
{
    public class MicroPhone
    {
        public Int32 IndexKey { get; set; }
        public string Name { get; set; }
    }
}
