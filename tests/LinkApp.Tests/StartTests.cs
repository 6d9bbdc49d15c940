/*
 * Starts the built LinkApp.exe under mono in a new temporary folder and checks it end to end over
 * HTTP: its first output line, its WSDL, one SOAP call, and the database and call log it creates
 * in its working folder. The process is killed and the folder deleted whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace LinkApp.Tests
{
    public class StartTests
    {
        //The program as its users start it, in a folder of its own, where it creates its database and logs
        [Fact]
        public async Task TheStartedProgramServesTheWsdlAndAnswersSoapFromItsNewDatabase()
        {
            // A fresh folder, so the program starts without a database.
            string folder = Path.Combine(Path.GetTempPath(), "linkapp-start-" + TestData.NewId());
            Directory.CreateDirectory(folder);
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LinkApp.exe") + "\"") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(startInfo))
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    Task<string> started = process.StandardOutput.ReadLineAsync();
                    // WhenAny returns the delay task after 60 seconds without output, which fails
                    // the Same check instead of waiting forever.
                    Assert.Same(started, await Task.WhenAny(started, Task.Delay(60000)));
                    string url = "http://127.0.0.1:8080/DefaultService.svc";
                    Assert.Contains("listening at " + url, await started);
                    Assert.Contains("PatientSubmissionAccept", await client.GetStringAsync(url + "?wsdl"));

                    StringContent request = new StringContent("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GetPatientStatus xmlns=\"http://tempuri.org/\">"
                        + "<crmContactId>crm-start-test</crmContactId></GetPatientStatus></s:Body></s:Envelope>", Encoding.UTF8, "text/xml");
                    // SOAP 1.1 selects the operation from this header.
                    request.Headers.Add("SOAPAction", "\"http://tempuri.org/IDefaultService/GetPatientStatus\"");
                    HttpResponseMessage response = await client.PostAsync(url, request);
                    // An unknown contact id answers Success, so the new empty database is enough.
                    Assert.Contains(">Success</", await response.Content.ReadAsStringAsync());

                    Assert.True(File.Exists(Path.Combine(folder, "eregistration.db")));
                    // The incoming call log records the parameter as it arrived.
                    Assert.Contains("crmContactId :crm-start-test", File.ReadAllText(Path.Combine(folder, "eregistration-incoming-calls.log")));
                }
                finally
                {
                    if (!process.HasExited) { process.Kill(); }
                    // Waits for the exit before deleting the folder, so the process no longer
                    // holds its files.
                    process.WaitForExit();
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
