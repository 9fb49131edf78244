using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// ICooWebService.testData's request: a company's user, its main list and the lists related to it.
    /// </summary>
    [Serializable]
    public class WSDLMessage
    {
        public string companyName { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public List<ListItemValuePair> mdata { get; set; }
        public List<WSDLRelatedList> rdata { get; set; }
    }

    /// <summary>
    /// One related list of a WSDLMessage, joined to the main list by mainId and relatedId.
    /// </summary>
    [Serializable]
    public class WSDLRelatedList
    {
        public int mainId { get; set; }
        public int relatedId { get; set; }
        public List<ListItemValuePair> clist { get; set; }
    }

    [Serializable]
    public class WSDLReturnMessage
    {
        public string msg { get; set; }
    }

    /// <summary>
    /// A streamed upload to ICooFileService.PutFile: the file's name and item in the headers, its bytes as the body.
    /// </summary>
    [MessageContract]
    public class FileUploadMessage : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public string fileName { get; set; }
        [MessageHeader(MustUnderstand = true)]
        public int itemId { get; set; }
        [MessageBodyMember(Order = 1)]
        public Stream fileStream { get; set; }

        public void Dispose()
        {
            if (fileStream != null) fileStream.Dispose();
        }
    }

    /// <summary>
    /// A streamed upload to ICooFileService.PutTemplateFile.
    /// </summary>
    [MessageContract]
    public class FileUploadTemplateMessage : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public string fileName { get; set; }
        [MessageHeader(MustUnderstand = true)]
        public string checkSum { get; set; }
        [MessageBodyMember(Order = 1)]
        public Stream fileStream { get; set; }

        public void Dispose()
        {
            if (fileStream != null) fileStream.Dispose();
        }
    }

    [MessageContract]
    public class FileUploadMessageReturn
    {
        [MessageBodyMember(Order = 1)]
        public int ID { get; set; }
        [MessageBodyMember(Order = 2)]
        public string virtualPath { get; set; }
    }

    public class FileEventArgs : EventArgs
    {
    }
}
