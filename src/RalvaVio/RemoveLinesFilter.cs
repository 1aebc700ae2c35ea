using System;
using System.Security;
using System.Security.Permissions;

namespace RalvaVio
{
    /// <summary>
    /// A filter that removes vertical and horizontal lines in a black and white (binary) image.
    /// </summary>
    public class RemoveLinesFilter : Filter, IDisposable
    {
        /// <summary>
        /// Native out-of-memory result, reported to callers as the wrapper's own code 2 instead.
        /// </summary>
        private const int ILT_NO_MEMORY = -16;
        private const int IL_ERR_NO_MEMORY = 2;

        /// <summary>
        /// Native config block passed to the filter call; destructor frees it and sets it to null.
        /// </summary>
        private unsafe ILTVERTLINESCONFIG* param;

        #region constructor, destructor

        /// <summary>
        /// Allocates the native config block; MinLength starts at 100 pixels.
        /// </summary>
        public RemoveLinesFilter()
        {
            unsafe
            {
                param = (ILTVERTLINESCONFIG*)NativeMethods.@new((uint)sizeof(ILTVERTLINESCONFIG));
            }
            MinLength = 100;
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                destructor();
                GC.SuppressFinalize(this);
            }
            else
                destructor();
        }

        /// <summary>
        /// Releases all resources used by the Filter.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the RemoveLinesFilter.
        /// </summary>
        ~RemoveLinesFilter()
        {
            destructor();
        }

        private void destructor()
        {
            unsafe
            {
                if (param != null)
                {
                    NativeMethods.delete(param);
                    // Nulling lets destructor run again without effect, so a second Dispose or a
                    // later finalizer never frees the block twice.
                    param = null;
                }
            }
        }

        #endregion

        #region public properties

        /// <summary>
        /// Used to set or get the minimum length of  lines to be removed (in pixel).
        /// </summary>
        public int MinLength
        {
            get
            {
                unsafe
                {
                    // MinLength is kept in the first int of the native config block that param
                    // points to.
                    return *(int*)param;
                }
            }
            set
            {
                unsafe
                {
                    *(int*)param = value;
                }
            }
        } // MinLength
        #endregion

        #region protected functions

        private protected override unsafe int processIntern(ILTIMAGE** pOutImage, ILTIMAGE* pInpImage)
        {
            // param carries MinLength to the native filter.
            int result = NativeMethods.IL_FilterEx(pOutImage, pInpImage, ILTFILTTYPE.ILT_FILTERVERTLINES, param);
            // Only out-of-memory is translated; every other native result, including success, is
            // returned unchanged.
            if (result == ILT_NO_MEMORY)
                return IL_ERR_NO_MEMORY;
            return result;
        }

        #endregion
    } // RemoveLinesFilter
} // RalvaVio
