/*
 * Abstract base for image filters: Process returns a result image and ProcessInPlace alters the
 * given one. Each calls its try-prefixed helper and, on OutOfMemoryException, collects garbage,
 * waits for finalizers and retries exactly once. Subclasses supply processIntern over native image
 * pointers.
 */
using System;
using System.Diagnostics;

namespace RalvaVio
{
    public abstract partial class Filter
    {
        private protected abstract unsafe int processIntern(ILTIMAGE** pOutImage, ILTIMAGE* pInpImage);

        /// <summary>
        /// Private protected, so only derived classes in this assembly can subclass.
        /// </summary>
        private protected Filter()
        {
            
        }
        
        public XImage Process(XImage ximage)
        {
            
            try
            {
                return tryProcess(ximage);
            }	
            catch (OutOfMemoryException)
            {
                // one more try
                GC.Collect();
                GC.WaitForPendingFinalizers();
                return tryProcess(ximage);
            }					
        }
        
            
        public void ProcessInPlace(XImage ximage)
        {
            
            try
            {
                tryProcessInPlace(ximage);
            }	
            catch (OutOfMemoryException)
            {
                // one more try
                GC.Collect();
                GC.WaitForPendingFinalizers();
                tryProcessInPlace(ximage);
            }					
        }
        
        /// <summary>
        /// Returns null unless a derived class overrides it.
        /// </summary>
        private protected virtual XImage createEmptyTarget(XImage target)
        {
            return null;
        }
    }
	

}
