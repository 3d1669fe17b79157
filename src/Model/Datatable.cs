/*
 * Carries a paged table result: a draw number, total and filtered counts, an untyped data payload,
 * an error list and two further counts. Each property simply reads and writes its backing field,
 * with no validation and no link between the counts.
 */
using System.Collections.Generic;

namespace services.mvc.api.Model
{
    public class Datatable
    {
        /// <summary>
        /// draw starts at 1 and every count at 0.
        /// </summary>
        private int _draw = 1;
        private int _recordsTotal = 0;
        private int _recordsFiltered = 0;
        /// <summary>
        /// data stays null until set.
        /// </summary>
        private object _data;
        /// <summary>
        /// errors starts as an empty list so callers can Add without a null check. The setter still
        /// accepts null and replaces that list.
        /// </summary>
        private List<string> _errors = new List<string>();
        private int _total = 0;
        private int _totalrecords = 0;

        public int draw
        {
            get
            {
                return _draw;
            }

            set
            {
                _draw = value;
            }
        }

        public int recordsTotal
        {
            get
            {
                return _recordsTotal;
            }

            set
            {
                _recordsTotal = value;
            }
        }

        public int recordsFiltered
        {
            get
            {
                return _recordsFiltered;
            }

            set
            {
                _recordsFiltered = value;
            }
        }

        public object data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = value;
            }
        }

        public List<string> errors
        {
            get
            {
                return _errors;
            }

            set
            {
                _errors = value;
            }
        }

        public int total
        {
            get
            {
                return _total;
            }

            set
            {
                _total = value;
            }
        }

        public int totalrecords
        {
            get
            {
                return _totalrecords;
            }

            set
            {
                _totalrecords = value;
            }
        }
    }
}
