/*
 * Pairs an operation code from any enum type with its task and the window tied to it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;

namespace PdbSyncClientLib
{
    internal class OperationStatus<OpType> where OpType : Enum
    {
        public OpType OpCode { get; set; }
        public Task OpTask { get; set; }
        public Window MainWindow { get; set; }

    }
}
