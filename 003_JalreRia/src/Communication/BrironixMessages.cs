namespace JalreRia.Communication
{
    // The XML requests that TecBOSTCPConnector sends to BriroNix.Command and the answers it reads
    // back. XmlSerializer writes and reads them, so they are public with public properties; the
    // class name is the root element.

    public class SelectSchadenkontoRequest
    {
        public string Requesttype { get; set; }
        public int RequestId { get; set; }
        public string IconFileName { get; set; }
        public int Port { get; set; }
    }

    public class SelectSchadenkontoResponse
    {
        public string SchadenkontoId { get; set; }
    }

    public class OpenSchadenkontoRequest
    {
        public string Requesttype { get; set; }
        public int RequestId { get; set; }
        public int Port { get; set; }
        public string SchadenkontoId { get; set; }
    }

    public class OpenSchadenkontoResponse
    {
        public bool Success { get; set; }
    }

    public class BenutzerEinsatzRequest
    {
        public string Requesttype { get; set; }
        public int RequestId { get; set; }
        public int Port { get; set; }
    }

    public class BenutzerEinsatzResponse
    {
        public bool Success { get; set; }
    }

    public class ShowTacticalSymbolInformationRequest
    {
        public string Requesttype { get; set; }
        public int RequestId { get; set; }
        public int Port { get; set; }
        public string TacticalSymbolId { get; set; }
        public string DamageAccountName { get; set; }
    }

    public class ShowTacticalSymbolInformationResponse
    {
        public bool Success { get; set; }
    }
}
