/*
 * Collects the errors found for one CAN package, plus errors keyed by the index of an item in the
 * package's stream. Both lists start as null and grow by copying into a one-longer array on each
 * add, so callers get null rather than an empty array until something has been added.
 */
using System;
using System.Collections.Generic;
using CommBase.Protocol;
using CanComm;

namespace ProtcolWindow
{
    class PackageErrorContainer
    {
        private ICanPackage canPackage;
        private IError[] errors;
        StreamItemErrors streamErrors;

        public ICanPackage CanPackage { get { return canPackage; } }

        public IError[] GetErrors()
        {
            return errors;
        }

        /// <summary>
        /// Becomes true on the first AddStreamItemError call, which creates the nested store.
        /// </summary>
        public bool HasStreamItemErrors { get { return streamErrors != null; } }

        public IError[] GetStreamItemErrors(int index)
        {
            return streamErrors != null ? streamErrors.GetErrors(index) : null;
        }

        public void AddStreamItemError(int index, IError error)
        {
            if (streamErrors == null)
                streamErrors = new StreamItemErrors();

            streamErrors.AddError(index, error);
        }

        class StreamItemErrors
        {
            IError[][] errors;

            public void AddError(int index, IError error)
            {
                // An index past the end grows the outer array to index + 1; for example, length 2
                // and index 5 gives length 6, with rows 0 and 1 copied, rows 2 to 4 null and row 5
                // holding the new error.
                if (errors == null || errors.Length <= index)
                {
                    IError[][] tmp = new IError[index + 1][];
                    if (errors != null)
                       errors.CopyTo(tmp, 0);

                    errors = tmp;
                    errors[index] = new IError[] { error };
                }
                else if (errors[index] == null)
                {
                    errors[index] = new IError[] { error };
                }
                else
                {
                    IError[] sub = new IError[errors[index].Length + 1];
                    Array.Copy(errors[index], sub, errors[index].Length);
                    sub[sub.Length - 1] = error;
                    errors[index] = sub;
                }
            }

            public IError[] GetErrors(int index)
            {
                // Returns null for an index past the end, and also for a skipped row that never
                // received an error.
                if (errors.Length <= index)
                    return null;

                return errors[index];
            }

        }

        public PackageErrorContainer(ICanPackage canPackage)
        {
            this.canPackage = canPackage;
        }

        public void AddError(IError error)
        {
            if (errors == null)
                errors = new IError[] { error };
            else
            {
                IError[] tmp = new IError[errors.Length + 1];
                errors.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = error;
                errors = tmp;
            }

        }

    }
}
