/*
 * Runs end-to-end tests against a SOAP service. Call wraps each request in an envelope, posts it
 * to the URL in SERVICE_URL and returns the method's Result element; Certificate and List build
 * the two common argument shapes on top of it. Certificate tests pass the returned URL to Pdf,
 * which finds that file under WEB_ROOT and reads it through Poppler with pdfinfo and pdftotext.
 * Every call shares one static HttpClient and, unless a test swaps it, the same login fragment.
 */
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

// SOAP calls to the running service (test.sh starts it on a database loaded with tests/data.sql).
public class ServiceTests {
    /// <summary>
    /// A request that runs past three minutes ends in a timeout exception that fails the test,
    /// instead of hanging.
    /// </summary>
    static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };
    /// <summary>
    /// The request element's xmlns and every result lookup use this namespace, so if it differs
    /// from the service's, each lookup returns null.
    /// </summary>
    static readonly XNamespace Ns = "http://acreditacion.example";
    /// <summary>
    /// This is appended after the arguments; the refusal tests pass a copy with one part changed.
    /// </summary>
    const string Login = "<user>SOAP_USER</user><pw>SOAP_PASSWORD</pw>";

    // The method's result element, or null when the answer has none (a null result).
    static XElement Call(string method, string arguments) {
        // The method and arguments are inserted unescaped, so they must already be well-formed
        // XML; a value containing < or & would break the envelope.
        string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
            + $"<{method} xmlns=\"{Ns}\">{arguments}</{method}></soap:Body></soap:Envelope>";
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("SERVICE_URL")) {
            Content = new StringContent(envelope, Encoding.UTF8, "text/xml"),
        };
        request.Headers.Add("SOAPAction", $"\"{Ns}/{method}\"");
        HttpResponseMessage response = Http.Send(request);
        string body = response.Content.ReadAsStringAsync().Result;
        // The body is the failure message, so a fault's text appears in the test output.
        Assert.True(response.IsSuccessStatusCode, body);
        // This returns null when no Result element is present, which the refusal and unknown-event
        // tests assert. It throws if there is more than one.
        return XDocument.Parse(body).Descendants(Ns + method + "Result").SingleOrDefault();
    }

    /// <summary>
    /// .Value throws on a null result, so certificate methods must answer with an element; an empty
    /// one gives "". The nif element is sent empty unless one is given.
    /// </summary>
    static string Certificate(string method, int evento, int actividad, int persona, int fecha, string tipo, string nif = "", string login = Login) =>
        Call(method, $"<nIdEvento>{evento}</nIdEvento><nIdActividad>{actividad}</nIdActividad><nIdPersona>{persona}</nIdPersona>"
            + $"<nFechaId>{fecha}</nFechaId><sTipo>{tipo}</sTipo><nif>{nif}</nif>{login}").Value;

    /// <summary>
    /// The ?. turns a missing result into a null list instead of an exception. The fecha element is
    /// always sent empty.
    /// </summary>
    static List<XElement> List(string method, string nif, string login = Login) =>
        Call(method, $"<nif>{nif}</nif><fecha></fecha>{login}")?.Elements().ToList();

    // The PDF that the URL names, in the web root: its page size and its text on one line.
    static (string size, string text) Pdf(string url) {
        Assert.StartsWith("http://acreditacions.example/", url);
        // Only the URL's last segment is used: ".../abc.pdf" becomes WEB_ROOT/abc.pdf.
        string file = Path.Combine(Environment.GetEnvironmentVariable("WEB_ROOT"), url.Substring(url.LastIndexOf('/') + 1));
        // The pattern needs "Pages: 1", so a PDF with more than one page gives an empty size and
        // fails the size assertion.
        string size = Regex.Match(Poppler("pdfinfo", file), @"Pages:\s+1\s[\s\S]*Page size:\s+(\d+ x \d+)").Groups[1].Value;
        // With "-", pdftotext writes to stdout; collapsing whitespace lets sentences that wrap
        // across lines match in one Contains.
        return (size, Regex.Replace(Poppler("pdftotext", file, "-"), @"\s+", " "));
    }

    static string Poppler(string tool, params string[] arguments) {
        Process process = Process.Start(new ProcessStartInfo(tool, arguments) { RedirectStandardOutput = true });
        // Reading all output before WaitForExit keeps a full pipe from stalling the tool.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    [Fact]
    public void Acreditacion_of_a_student_prints_the_rows_on_a_landscape_page() {
        (string size, string text) = Pdf(Certificate("get_Acreditacion", 1, 1, 1, 1, "Alumne"));
        // 842 x 595 points is A4 in landscape; the portrait test expects the reverse.
        Assert.Equal("842 x 595", size);
        Assert.Contains("Es certifica que ANNA PUIG SOLER ha participat en qualitat d'alumne amb aprofitament a l'activitat \"Gestió de projectes\", "
            + "realitzada a Sala Gran el 7 de novembre de 2025 (Matí), amb una durada de 10 hores lectives, "
            + "organitzada pel Grup de Fiscalitat, Delegació de Girona.", text);
        Assert.Contains("referència REF-2025-001.", text);
        Assert.Contains("Activitat acreditada amb 4 crèdits.", text);
        // A "<" in the text would mean markup was printed instead of rendered.
        Assert.DoesNotContain("<", text);
    }

    [Fact]
    public void CertificadoAsistencia_prints_the_rows_on_a_portrait_page() {
        (string size, string text) = Pdf(Certificate("get_CertificadoAsistencia", 1, 1, 1, 1, "Alumne"));
        Assert.Equal("595 x 842", size);
        Assert.Contains("Es certifica que ANNA PUIG SOLER ha participat en qualitat d'alumne amb aprofitament a l'activitat \"Gestió de projectes\", "
            + "realitzada a Sala Gran el 7 de novembre de 2025 (Matí), amb una durada de 10 hores lectives", text);
        Assert.Matches(@"Barcelona, a \d+ d", text);
        Assert.DoesNotContain("<", text);
        Assert.Equal("", Certificate("get_CertificadoAsistencia", 3, 3, 1, 0, "Alumne"));     // online, but the event has no course record
    }

    [Fact]
    public void Acreditacion_of_a_teacher_gives_the_hours_taught_and_half_again_their_share_of_credits() {
        (_, string text) = Pdf(Certificate("get_Acreditacion", 1, 1, 2, 2, "Docent"));
        Assert.Contains("JORDI VILA ROCA ha impartit 5 hores en qualitat de docent", text);
        Assert.Contains("el 7 de novembre de 2025 (Tarda)", text);
        Assert.Contains("amb 3 crèdits", text);       // 4 credits / 10 hours * 5 hours taught, plus half
    }

    [Fact]
    public void Acreditacion_of_an_online_course_by_nif_gives_the_virtual_room_the_event_dates_and_the_default_organiser() {
        (_, string text) = Pdf(Certificate("get_Acreditacion", 2, 2, 0, 3, "Alumne", "12345678-A"));
        Assert.Contains("ANNA PUIG SOLER ha participat en qualitat d'alumne a l'activitat \"Fiscalitat digital\", realitzada a Aula Virtual "
            + "del 3 d'abril de 2025 al 31 d'octubre de 2025, amb una durada de 25 hores lectives, organitzada per la Associació Professional Exemple.", text);
    }

    [Fact]
    public void Formacion_lists_the_accredited_sessions_attended() {
        List<XElement> list = List("get_Formacion", "12345678A");
        Assert.Equal(new[] { "1 1 Gestió de projectes Presencial 10 0 4 REF-2025-001 Anna Puig Soler 12345678A 2025-11-07T09:00:00",
                             "2 2 Fiscalitat digital Online 20 5 3 REF-2025-002 Anna Puig Soler 12345678A 2025-04-03T10:00:00",
                             "4 4 Taller de lideratge Presencial 0 0 2 REF-2025-003 Anna Puig Soler 12345678A 2025-06-02T09:00:00" },
            list.Select(Summary));
    }

    [Fact]
    public void Docencia_lists_the_accredited_sessions_taught() {
        List<XElement> list = List("get_Docencia", "87654321B");
        Assert.Equal(new[] { "1 1 Gestió de projectes Presencial 10 0 4 REF-2025-001 Jordi Vila Roca 87654321B 2025-11-07T09:00:00" }, list.Select(Summary));
    }

    /// <summary>
    /// Casting a missing element to string gives null, which Join writes as nothing, so a missing
    /// field appears as a double space.
    /// </summary>
    static string Summary(XElement item) => string.Join(" ", new[] { "idEvento", "idActividad", "nombreCurso", "modalidad", "horasPresenciales", "horasTutorizadas",
        "creditosPresenciales", "refAcreditacio", "nombre", "apellido1", "apellido2", "nif", "fechaInicio" }.Select(name => (string)item.Element(Ns + name)));

    [Fact]
    public void Evento_is_read_from_its_row() {
        XElement evento = Call("recoge_Evento_PorId", "<nEventoId>1</nEventoId>" + Login);
        Assert.Equal("Jornada de gestió 2025-11-07T09:00:00 2025-11-07T19:00:00 1 1 true", string.Join(" ",
            new[] { "m_sNombre", "m_dtFecha_Inicio", "m_dtFecha_Fin", "m_nFK_Recinto", "m_nFk_Curso_Syravan", "m_bFinalizado" }.Select(name => (string)evento.Element(Ns + name))));
    }

    [Fact]
    public void A_wrong_user_or_password_is_refused() {
        const string refused = "No s'ha pogut identificar l'usuari per aquest webservice.";
        // Certificate methods return this message as their result text, while the list and event
        // methods return no result at all.
        Assert.Equal(refused, Certificate("get_Acreditacion", 1, 1, 1, 1, "Alumne", login: "<user>SOAP_USER</user><pw>x</pw>"));
        Assert.Equal(refused, Certificate("get_CertificadoAsistencia", 1, 1, 1, 1, "Alumne", login: "<user>x</user><pw>SOAP_PASSWORD</pw>"));
        Assert.Null(List("get_Formacion", "12345678A", "<user>SOAP_USER</user><pw>x</pw>"));
        Assert.Null(List("get_Docencia", "87654321B", "<user>x</user><pw>SOAP_PASSWORD</pw>"));
        Assert.Null(Call("recoge_Evento_PorId", "<nEventoId>1</nEventoId><user>SOAP_USER</user><pw>x</pw>"));
    }

    [Fact]
    public void An_empty_nif_or_an_unknown_event_gives_no_answer() {
        Assert.Null(List("get_Formacion", ""));
        Assert.Null(List("get_Docencia", ""));
        // An unknown event id gives an empty certificate rather than a refusal.
        Assert.Equal("", Certificate("get_Acreditacion", 99, 1, 1, 1, "Alumne"));
        Assert.Null(Call("recoge_Evento_PorId", "<nEventoId>99</nEventoId>" + Login));
    }
}
