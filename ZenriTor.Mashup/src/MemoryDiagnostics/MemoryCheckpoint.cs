/*
 * Immutable record pairing a text label with a memory usage figure; only same-assembly code
 * creates one.
 */
namespace MemoryDiagnostics {
    
    
    public class MemoryCheckpoint {
        
        internal MemoryCheckpoint(string text, long memoryUsage) {
            this.Text = text;
            this.MemoryUsage = memoryUsage;
        }
        
        public string Text { get; private set; }

        public long MemoryUsage { get; private set; }
    }
}
