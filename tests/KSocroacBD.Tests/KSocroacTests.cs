using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading.Tasks;
using Xunit;

namespace KSocroacBD.Tests
{
    /// <summary>
    /// xUnit makes one ServerFixture, and so one server process, for all the tests of this class.
    /// Providers stored by one test stay in the server until it restarts.
    /// </summary>
    public class KSocroacTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public KSocroacTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// A fresh client for each caller, logged in with fixed credentials, so that tests don't
        /// share a channel.
        /// </summary>
        private KSocroac LogIn()
        {
            var client = new KSocroac();
            client.Set_Appserver("localhost", server.Port);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
            return client;
        }

        [Fact]
        public void ProgramLogin_AnswersTheUserOrTheServersError()
        {
            var client = new KSocroac();
            client.Set_Appserver("localhost", server.Port);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out object user, out string error));
            // The server answers a good login by echoing the input back as the user.
            Assert.Equal(new object[] { "ana", "secreto" }, user);
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "secreto" }, out _, out error));
            Assert.Equal("The user is empty", error);
        }

        [Fact]
        public void AS_ApplyUpdates_ThenAS_GetRecords_ReadTheDataBack()
        {
            var client = LogIn();
            object ownerData = null, parameters = DBNull.Value;
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Empleados", new object[] { "1001", "Ana" }, 0, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal(new object[] { "1001", "Ana" }, client.AS_GetRecords("Empleados", -1, out int records, 0, null, ref parameters, ref ownerData));
            // 2 is the length of the stored array { "1001", "Ana" }, which the server counts as
            // the records.
            Assert.Equal(2, records);
            // The printed line shows how the arguments travel: the null CommandText arrives as ""
            // and the DBNull parameters as a one-item array [""].
            Assert.True(server.Printed("AS_GetRecords(\"Empleados\", -1, 0, \"\", [\"\"])"));
            // Contains, not Equal, because the comma-joined names may also hold providers that
            // other tests stored in the same server process.
            Assert.Contains("Empleados", (string)client.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_RowRequest_DataRequest_Execute_AnswerFromTheServer()
        {
            var client = LogIn();
            object ownerData = "propio", parameters = new object[] { 7 };
            Assert.Equal(new object[] { "Empleados", "propio" }, client.AS_GetParams("Empleados", ref ownerData));
            Assert.Equal("fila", client.AS_RowRequest("Empleados", "fila", 1, ref ownerData));
            // A DBNull Data reaches the server as [""], and the server echoes it back.
            Assert.Equal(new object[] { "" }, client.AS_DataRequest("Empleados", DBNull.Value));
            client.AS_Execute("Empleados", "UPDATE", ref parameters, ref ownerData);
            // The server sets OwnerData to the CommandText, so this checks that the ref argument
            // comes back to the caller.
            Assert.Equal("UPDATE", ownerData);
        }

        [Fact]
        public void KactusCalls_AnswerFromTheServer()
        {
            var client = LogIn();
            // As in AS_DataRequest, DBNull becomes [""], and the server returns its length, 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out object generic));
            Assert.Equal(new object[] { "" }, generic);
            // A one-minute window on each side allows for the time the call takes.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.BuscarPathProgramaArreglo(new object[] { "NM" }, "p", "U", "ana", out object path);
            Assert.Equal(new object[] { "NM", "p", "U", "ana" }, path);
            Assert.Equal(2, client.GenerarRMT(new object[] { 1, 2 }));
            client.AsignaEmpresa(new object[] { "EMP9" });
            client.ActualizarSalidas("NM9");
            // These calls return nothing, so the server's printed lines are the only proof they
            // arrived.
            Assert.True(server.Printed("AsignaEmpresa([\"EMP9\"])") && server.Printed("ActualizarSalidas(\"NM9\")"));
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out object rows, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, rows);
            Assert.Equal("", error);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out _, out error));
            Assert.Equal("The SQL is empty", error);
            Assert.Equal(1, client.EnviaCorreo(new object[] { "a@b.co" }, out object mail, out error));
            Assert.Equal(new object[] { "a@b.co" }, mail);
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMException()
        {
            var client = LogIn();
            object ownerData = null, parameters = DBNull.Value;
            // "Nadie" was never stored, so the server throws a FaultException. The client rethrows
            // it as a COMException with the same message.
            var ex = Assert.Throws<COMException>(() => client.AS_GetRecords("Nadie", -1, out _, 0, "", ref parameters, ref ownerData));
            Assert.Equal("The provider Nadie holds no data", ex.Message);
        }

        [Fact]
        public void AfterTheServerRestarts_CallsOpenANewChannelAndLogInAgain()
        {
            KSocroac updates = LogIn(), sql = LogIn();
            // Stop kills the process. Start clears Lines, launches a new one and waits for its
            // first line.
            server.Stop();
            server.Start();
            object ownerData = null;
            Assert.Equal(DBNull.Value, updates.AS_ApplyUpdates("Cargos", new object[] { "C1" }, 0, out _, ref ownerData));
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
            string login = "ProgramLogin([\"ana\", \"secreto\"])", sqlLine = "EjecutarSQL([\"SELECT 1\"])";
            Assert.True(server.Printed(sqlLine));
            lock (server.Lines)
                Assert.Equal(new[] { login, "AS_ApplyUpdates(\"Cargos\", [\"C1\"], 0)", login, sqlLine }, server.Lines.Skip(1));
        }

        [Fact]
        public async Task WhenTheReplyTimesOut_TheUpdateAndTheSQLAreNotSentAgain()
        {
            KSocroac updates = LogIn(), sql = LogIn();
            foreach (var client in new[] { updates, sql })
                ((IContextChannel)typeof(KSocroac).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client)).OperationTimeout = TimeSpan.FromSeconds(1);
            server.Signal("STOP");
            // CONT is sent after 3 s, well after both 1-second timeouts have run out.
            var resume = Task.Delay(3000).ContinueWith(_ => server.Signal("CONT"));
            object ownerData = null;
            var update = Task.Run(() => updates.AS_ApplyUpdates("Turnos", new object[] { "T1" }, 0, out _, ref ownerData));
            var statement = Task.Run(() => sql.EjecutarSQL(new object[] { "DELETE T1" }, out _, out _));
            await Assert.ThrowsAsync<COMException>(() => update);
            await Assert.ThrowsAsync<COMException>(() => statement);
            // Once resumed, the server handles the requests that reached it while it was paused.
            await resume;
            foreach (var line in new[] { "AS_ApplyUpdates(\"Turnos\", [\"T1\"], 0)", "EjecutarSQL([\"DELETE T1\"])" })
            {
                Assert.True(server.Printed(line));
                lock (server.Lines)
                    Assert.Single(server.Lines, line);
            }
        }

        [Fact]
        public void AfterDispose_CallsFailWithCOMException()
        {
            var client = LogIn();
            client.Dispose();
            // Once disposed, the client reports any call as a COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
