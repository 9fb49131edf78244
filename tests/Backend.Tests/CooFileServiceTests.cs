/*
 * Tests CooFileService uploads and downloads and the database rows they keep. The fixture opens
 * AccountService with a plain binding and CooFileService with a streamed one on loopback. It
 * registers a company and deletes that company's folder of stored files. Call sends a Credentials
 * header for the registered user on a streamed channel. Scalar runs SQL on the company's database
 * with @c bound to the company id, so tests can check the rows and totals the service writes. An
 * upload returns an attachment ID and a virtual path of the form "<companyId>\...". That path is
 * what the get and delete operations take.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using CyvaVel.WcfCommon;
using CyvaVel.WcfServer;
using CyvaVel.WcfServer.ServerCore;
using MIDALOR.COM.SQLWrap;
using WcfIdentity;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Hosts AccountService and CooFileService (streamed) on loopback, registers a company and
    /// calls the file service as its signed-in user.
    /// </summary>
    public class CooFileServiceFixture : IDisposable
    {
        /// <summary>
        /// Port 18763 keeps these hosts apart from the other fixtures' hosts.
        /// </summary>
        public const string Base = "http://127.0.0.1:18763/";
        private readonly ServiceHost account, files;
        /// <summary>
        /// The registered user's credentials, reused by every Call.
        /// </summary>
        public readonly string User = "boss", Password = "pw1";
        public int CompanyId;

        public CooFileServiceFixture()
        {
            account = new ServiceHost(typeof(AccountService), new Uri(Base + "AccountService"));
            account.AddServiceEndpoint(typeof(IAccountService), new BasicHttpBinding(), "");
            account.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            account.Description.Behaviors.Add(new ChallengeSecurityBehavior(false));
            files = new ServiceHost(typeof(CooFileService), new Uri(Base + "CooFileService"));
            // Streamed transfer lets uploads and downloads pass as streams. The client binding in
            // Call is built with Streamed to match.
            files.AddServiceEndpoint(typeof(ICooFileService), new BasicHttpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = 1 << 24 }, "");
            files.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            files.Description.Behaviors.Add(new ChallengeSecurityBehavior(true));
            // Mono's ServiceHost.Open/Close leave an ambient transaction on the calling thread (see
            // BusinessFixture): hosts open and close on a thread of their own.
            BusinessFixture.OnOwnThread(() => { account.Open(); files.Open(); });
            // "fc" plus 10 hex digits of a new GUID, so each run registers a new company.
            var company = "fc" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var client = new ChannelFactory<IAccountService>(BusinessFixture.ClientBinding(), Base + "AccountService").CreateChannel();
            string msg;
            // Unlike BusinessFixture.Register, CreateUser's result is not checked. A failure only
            // shows up later when Login or a call fails.
            client.CreateUser(User, Password, "f@example.com", out msg, company);
            client.Login(User, Password, company, out CompanyId);
            // Company ids come again after the SQL stand-in restarts: drop files left by an earlier run
            // (App.config FileFolder "files").
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files", CompanyId.ToString());
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        public R Call<R>(Func<ICooFileService, R> call)
        {
            var client = new ChannelFactory<ICooFileService>(BusinessFixture.ClientBinding(TransferMode.Streamed), Base + "CooFileService").CreateChannel();
            using (new OperationContextScope((IContextChannel)client))
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(new Credentials { UserName = CompanyId + ":" + User, Password = Password }.ToMessageHeader());
                return call(client);
            }
        }

        public object Scalar(string sql)
        {
            // ExecuteScalar returns the first column of the first row. SQL passed in must use @c
            // for the company id.
            return DataProvider.ExecuteScalar(sql, SCS.databaseString(CompanyId), new SqlParameter("@c", CompanyId));
        }


        public void Dispose()
        {
            BusinessFixture.OnOwnThread(() => { files.Close(); account.Close(); });
        }
    }

    public class CooFileServiceTests : IClassFixture<CooFileServiceFixture>
    {
        private readonly CooFileServiceFixture f;

        public CooFileServiceTests(CooFileServiceFixture f)
        {
            this.f = f;
        }

        private FileUploadMessageReturn Put(string name, string text)
        {
            // The body is sent as UTF-8 bytes, so "hello file" is 10 bytes. The item id is 0.
            return f.Call(c => c.PutFile(new FileUploadMessage { fileName = name, itemId = 0, fileStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) }));
        }

        private string Read(Stream s)
        {
            // Disposing the reader also disposes the downloaded stream.
            using (var r = new StreamReader(s)) return r.ReadToEnd();
        }

        [Fact]
        public void PutFileStoresAndRecordsItAndGetFileStreamsItBack()
        {
            // isnull makes a company with no totalSize yet count as 0.
            var before = Convert.ToSingle(f.Scalar("select isnull(totalSize,0) from [dbo].[Company] where ID=@c"));
            var r = Put("a.txt", "hello file");
            // "\\" is a single backslash, so the path must start with the company id and one
            // backslash.
            Assert.StartsWith(f.CompanyId + "\\", r.virtualPath);
            Assert.Equal("a.txt", f.Scalar("select Filename from [dbo].[Attachment] where companyId=@c and ID=" + r.ID));
            // The total grows by the 10 bytes uploaded.
            Assert.Equal(before + 10, Convert.ToSingle(f.Scalar("select totalSize from [dbo].[Company] where ID=@c")));
            Assert.Equal("hello file", f.Call(c => Read(c.GetFile(r.virtualPath))));
        }

        [Fact]
        public void GetFileOfAFileThatIsNotThereFaults()
        {
            // A path under the company with no stored file faults, not an empty stream.
            Assert.ThrowsAny<FaultException>(() => f.Call(c => c.GetFile(f.CompanyId + "\\20000101\\none.txt")));
        }

        [Fact]
        public void DeleteFileRemovesFileAndRecord()
        {
            var r = Put("b.txt", "bye");
            f.Call(c => { c.DeleteFile(r.virtualPath); return 0; });
            // After DeleteFile, no Attachment row has the returned ID.
            Assert.Equal(0, Convert.ToInt32(f.Scalar("select count(*) from [dbo].[Attachment] where companyId=@c and ID=" + r.ID)));
            Assert.ThrowsAny<FaultException>(() => f.Call(c => c.GetFile(r.virtualPath)));
        }

        [Fact]
        public void DeleteFileByIDRemovesAttachmentAndItsMap()
        {
            var r = Put("c.txt", "mapped");
            // The trailing "select 1" gives ExecuteScalar a value to return, so Scalar can run an
            // insert. The map links the attachment to category 7.
            f.Scalar("insert into [dbo].[AttachmentMap](attachmentId, categoryId, companyId) values(" + r.ID + ", 7, @c) select 1");
            // DeleteFileByID takes the attachment id and the category id the map was made for.
            f.Call(c => { c.DeleteFileByID(r.ID, 7); return 0; });
            Assert.Equal(0, Convert.ToInt32(f.Scalar("select count(*) from [dbo].[AttachmentMap] where companyId=@c and attachmentId=" + r.ID)));
            Assert.ThrowsAny<FaultException>(() => f.Call(c => c.GetFile(r.virtualPath)));
        }

        [Fact]
        public void CalculateFileSizeSumsTheCompanysFiles()
        {
            Put("d.txt", "some bytes");
            // A wrong total is written first, so the test can tell that calculateFileSize rewrote
            // it.
            f.Scalar("update [dbo].[Company] set totalSize=12345 where ID=@c select 1");
            f.Call(c => { c.calculateFileSize(f.CompanyId); return 0; });
            // The expected total is every attachment size plus every template size of the company,
            // each summed with isnull so it is 0 when there are no rows.
            var recorded = Convert.ToSingle(f.Scalar("select (select isnull(sum(ContentSize),0) from [dbo].[Attachment] where companyId=@c) + (select isnull(sum(ContentSize),0) from [dbo].[CooTemplateFile] where companyId=@c)"));
            Assert.Equal(recorded, Convert.ToSingle(f.Scalar("select totalSize from [dbo].[Company] where ID=@c")));
        }

        [Fact]
        public void PutTemplateFileRecordsItAndGetTemplateFileStreamsIt()
        {
            var r = f.Call(c => c.PutTemplateFile(new FileUploadTemplateMessage { fileName = "print.xlsx", checkSum = "abc", fileStream = new MemoryStream(Encoding.UTF8.GetBytes("template")) }));
            // The checkSum is stored exactly as sent.
            Assert.Equal("abc", f.Scalar("select checkSum from [dbo].[CooTemplateFile] where companyId=@c and filename='print.xlsx'"));
            Assert.Equal("template", f.Call(c => Read(c.GetTemplateFile(r.virtualPath))));
        }

        [Fact]
        public void ATemplateThatWasReadCanBeReplaced()
        {
            // Both uploads use the same file name, with the text itself as checkSum, so the second
            // upload replaces the first.
            Func<string, FileUploadMessageReturn> put = text => f.Call(c => c.PutTemplateFile(new FileUploadTemplateMessage { fileName = "replace.frx", checkSum = text, fileStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) }));
            var r = put("first");
            Assert.Equal("first", f.Call(c => Read(c.GetTemplateFile(r.virtualPath))));
            // The second upload's return value is not used. The first virtual path must already
            // serve the new content.
            put("second content");
            Assert.Equal("second content", f.Call(c => Read(c.GetTemplateFile(r.virtualPath))));
        }

        [Fact]
        public void UpdateTemplateCacheTimeBumpsTheTemplateTime()
        {
            // The Template cache time is moved far into the past, so any bump by
            // updateTemplateCacheTime shows in the comparison below.
            f.Scalar("update [dbo].[CooCacheTime] set cacheTime='2000-01-01' where companyId=@c and cacheName='Template' select 1");
            f.Call(c => { c.updateTemplateCacheTime(); return 0; });
            Assert.True(Convert.ToDateTime(f.Scalar("select cacheTime from [dbo].[CooCacheTime] where companyId=@c and cacheName='Template'")) > new DateTime(2001, 1, 1));
        }
    }
}
