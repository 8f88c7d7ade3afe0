namespace System.Global { }
