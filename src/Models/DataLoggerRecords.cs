/*
 * Groups logged records under an Id that Date reads as Unix seconds in UTC, so 86400 gives 2
 * January 1970. Count throws while list is null.
 */
using System;
using System.Collections.Generic;

namespace it.dratefen.calibrator.Models
{
    public  class DataLoggerRecords
    {
        public long Id { get; set; }
        public int Count
        {
            get
            {
                return list.Count;
            }
        }
        public List<DataLoggerRecordModel> list { get; set; }
		public DateTime Date
		{
			get
			{
				DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				return dt.AddSeconds(Id);
			}
		}
    }
}
