using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace LANNOTRA {
    /// <summary>
    /// Mutable value type: copying a FilePattern copies the StreamWriter reference, so both copies
    /// write to and close the same open log file.
    /// </summary>
    public struct FilePattern {
        public short saveMode;               //{0: 不紀錄}, {1: 開新檔模式, 記錄到檔案}
        public short saveInterval;
        public Boolean ifDefaultName;
        public String fileName;              //Default: FilePath\Log_yyyy-MM-dd_HH-mm.txt
        public StreamWriter useLog;
        public String fileStamp;
    }
    
    /// <summary>
    /// Value type holding one command exchange's state; assigning it to another variable copies the
    /// counters, so updates to the copy do not reach the original.
    /// </summary>
    public struct LogPattern {
        public CIO io;                 //Command Stack -> deQueue

        public long preTicks;                //紀錄前面Time Base
        public long nextCmdTicks;            //下次command Tick
        public String comparedStr;           //比較字串 (有前面來的字串,與目前這次比較方便)
        public short compareMode;            //比較模式
        public CmdDebug cmdPtn;

        public uint sendLoopCnt;

        public short errType;
        //{-3: 前面字串誤判}, -2 = received ok but no expect};
        
        public uint timeoutCnt;               //逾時計數
        public uint errorCnt;                 //比較錯誤計數
        
        public Boolean finished;
    };

}
