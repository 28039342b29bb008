/*
 * Drives the app from launch through its screens, one test per job. Each test feeds Session text
 * commands such as tap, type, pick, answer, scan and show, then checks the screen lines they
 * return. It also checks state the screens leave behind: the local database through App.db, the
 * shared ListaPedidos.Pedidos and Settings, the printer output read by Session.Printed, and the
 * server's own answers through Session.Post. Each test opens its own Session, with a fresh data
 * folder and its own server port. Tests run one at a time because Session turns off parallel runs,
 * and they share static state such as App.db and Settings.
 */
using System;
using System.Linq;
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using CaldaRio.App.Views;
using Xunit;

namespace CaldaRio.Tests
{
    using App = CaldaRio.App.App;

    /// <summary>
    /// One test a job of ../shared/jobs.md, done through the screens from the app's start.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Without a server, the login shows the connection error, yet Sobre still opens. With a
        /// server, a wrong password is refused and the right one lands on Categorias. Each login,
        /// operador, bilheteria and portaria, opens its own home screen, told apart by the menu or
        /// button shown.
        /// </summary>
        [Fact]
        public void J01_SignIn()
        {
            // With server: false nothing listens on the chosen port, so the app's requests cannot
            // connect.
            using (var s = new Session(server: false))
            {
                Assert.Contains("Não foi possível se conectar ao servidor. Tente novamente!", s.SignIn("operador"));
                s.Run("answer OK");
                Assert.Contains("page: Sobre", s.Run("tap Sobre a Rede CaldaRio"));
            }
            using (var s = new Session())
            {
                // Started holds what the screens showed at launch, before any command.
                Assert.Contains("page: Login", s.Started);
                Assert.Contains("alert: Usuário ou senha inválidos.", s.SignIn("operador", "9999"));
                s.Run("answer OK");
                Assert.Contains("page: Categorias", s.SignIn("operador"));
                Assert.Contains("menu: Cancelamento", s.Run("show"));
            }
            using (var s = new Session())
                Assert.Contains("button: EVENTOS", s.SignIn("bilheteria") + s.Run("show"));
            using (var s = new Session())
                Assert.Contains("button: VALIDAR INGRESSO", s.SignIn("portaria") + s.Run("show"));
        }

        [Fact]
        public void J02_StartSignedIn()
        {
            using var s = new Session();
            s.SignIn("operador");
            // The printer is paired before Restart, so the second run has a session and a saved
            // printer to bring back.
            s.Connect();
            s.Restart();
            // A restart on the same data skips Login: it shows the connecting indicator and lands
            // on Categorias, and the Online label shows the printer came back.
            Assert.Contains("loading: Conectando...", s.Started);
            Assert.Contains("page: Categorias", s.Started);
            Assert.Contains("label: Online", s.Run("tap Configurações", "show"));
        }

        [Fact]
        public void J03_FirstLoad()
        {
            using var s = new Session();
            var shown = s.SignIn("operador") + s.Run("show");
            Assert.Contains("row: Caldos", shown);
            Assert.Contains("row: Bebidas", shown);
            // The first load fills the local database: two admin passwords, one printer, and a
            // menu of two categories with two products each.
            Assert.Equal(2, App.db.All<SenhaAdmin>().Count);
            Assert.Single(App.db.All<Impressora>());
            Assert.Equal(2, App.db.FirstOrDefault<Cardapio>().Categorias.Count);
            var categorias = App.db.All<Categoria>();
            Assert.Equal(new[] { 2, 2 }, categorias.Select(x => x.Produtos.Count));
            // UrlImagem holds a local path, and the image was saved there during the load.
            Assert.True(System.IO.File.Exists(categorias[0].Produtos[0].UrlImagem));

            // Typing agua keeps only Bebidas, the category holding Agua.
            var busca = s.Run("type pesquisar agua", "show");
            Assert.DoesNotContain("row: Caldos", busca);
            Assert.Contains("row: Bebidas", busca);

            // With the production password on, Vender lists Caldos and drops Bebidas.
            s.Run("tap Configurações", "tap Ativar senha de produção", "tap Vender");
            var protegidas = s.Run("show");
            Assert.Contains("row: Caldos", protegidas);
            Assert.DoesNotContain("row: Bebidas", protegidas);
        }

        [Fact]
        public void J04_BuildAnOrder()
        {
            using var s = new Session();
            s.SignIn("operador");
            // Each tap adds one unit, so two taps give a line of 2 un. The PEDIDOS total is 2 ×
            // 12,00 + 10,50 = 34,50, which puts Caldo de Feijao at 10,50.
            var shown = s.Run("tap Caldos", "tap Caldo Verde", "tap Caldo Verde", "tap Caldo de Feijao", "show");
            Assert.Contains("Caldo Verde | Batata, couve e linguica | R$ 12,00 | 2 un.", shown);
            Assert.Contains("button: PEDIDOS | R$ 34,50", shown);
            // The shared list keeps one entry per product, in the order first tapped, with its
            // quantity.
            Assert.Equal(new[] { 2, 1 }, ListaPedidos.Pedidos.Select(x => x.Quantidade));
        }

        [Fact]
        public void J05_OrderList()
        {
            using var s = new Session();
            s.SignIn("operador");
            s.Run("tap Caldos", "tap Caldo Verde", "tap Caldo Verde", "tap Caldo de Feijao", "tap Bebidas", "tap PEDIDOS");
            // '>' taps a control inside a row. Minus takes Caldo Verde from 2 to 1, and minus on
            // Caldo de Feijao at 1 removes that line, leaving one entry worth 12,00.
            Assert.Contains("label: R$ 12,00", s.Run("tap Caldo Verde > -", "tap Caldo de Feijao > -", "show"));
            Assert.Single(ListaPedidos.Pedidos);
            // x asks first, and Sim empties the list to 0,00.
            Assert.Contains("alert: Remover todos os produtos? [Sim, Não]", s.Run("tap Caldo Verde > x"));
            Assert.Contains("label: R$ 0,00", s.Run("answer Sim", "show"));
            // CONFIRMAR with an empty list stays on Pedidos.
            Assert.Contains("page: Pedidos", s.Run("tap CONFIRMAR"));

            s.Run("back", "back", "tap Caldos", "tap Caldo Verde", "tap PEDIDOS");
            Assert.Contains("alert: Limpar a lista de pedido? [Sim, Não]", s.Run("tap LIMPAR PEDIDOS"));
            s.Run("answer Sim");
            // Confirming LIMPAR PEDIDOS empties the shared list itself, not just the screen.
            Assert.Empty(ListaPedidos.Pedidos);
            s.Run("tap Caldos", "tap Caldo Verde", "tap PEDIDOS");
            Assert.Contains("page: Confirmar", s.Run("tap CONFIRMAR"));
            // The received field appears only once Dinheiro is picked. With 20 received on a 12,00
            // order, the change is 20 − 12 = 8,00.
            Assert.DoesNotContain("Recebido:", s.Run("show"));
            Assert.Contains("label: Troco:\nlabel: R$ 8,00", s.Run("pick Forma Dinheiro", "type textRecebido 20", "show"));
        }

        [Fact]
        public void J06_ConfirmASale()
        {
            using var s = new Session();
            s.SignIn("operador");
            // With no printer connected, the sale is stopped at the printer prompt before anything
            // is stored.
            Assert.Contains("O dispositivo não está conectado à impressora! Deseja se conectar?", s.Sell("Caldos", "Dinheiro", "Caldo Verde", "Caldo Verde"));
            Assert.Empty(App.db.All<Venda>());
            // The answer must match the paired printer's entry exactly as the app lists it, name
            // and MAC.
            s.Run("answer Sim", "tap Conectar", $"answer Impressora Balcao ({Session.Balcao})", "answer OK");
            // After connecting, the same order is still pending, and Confirmar stores and prints
            // it.
            Assert.Contains("Pedido finalizado com sucesso!", s.Run("tap Confirmar", "answer Sim"));
            var venda = App.db.All<Venda>().Single();
            // Dinheiro is stored as form 0. The total is 2 × 12,00 = 24,00, and each unit gets its
            // own VendaProduto.
            Assert.Equal((0, 24m, 2), (venda.FormaPagamento, venda.PrecoTotal, venda.VendaProduto.Count));
            // Each unit prints its own ticket, numbered across the order.
            Assert.Contains("1/2", s.Printed());
            Assert.Contains("2/2", s.Printed());
            Assert.Empty(ListaPedidos.Pedidos);

            s.Run("answer OK");
            // A courtesy needs a password. 2222 is refused there, so no second sale is stored.
            s.Sell("Bebidas", "Cortesia", "Agua");
            Assert.Contains("Senha incorreta!", s.Run("answer 2222"));
            Assert.Single(App.db.All<Venda>());
        }

        [Fact]
        public void J07_CancelTickets()
        {
            using var s = Session.Pdv();
            s.Sell("Caldos", "Credito", "Caldo Verde", "Caldo de Feijao");
            // 2222 opens Cancelamento, where each sold unit is listed by number and name for
            // selection.
            s.Run("answer OK", "tap Cancelamento", "answer 2222", "tap 0001 Caldo Verde");
            Assert.Contains("Fichas canceladas com sucesso!", s.Run("tap CANCELAR FICHAS", "answer Sim"));
            Assert.Contains("CANCELADO", s.Printed());
            // The cancelled unit keeps its row, with Status false and GerenteId 1, the value tied
            // to password 2222 in this run.
            var cancelada = App.db.All<VendaProduto>(x => !x.Status).Single();
            Assert.Equal(("Caldo Verde", 1), (cancelada.Nome, cancelada.GerenteId));
            var lista = s.Run("answer OK", "show");
            Assert.DoesNotContain("Caldo Verde", lista);
            Assert.Contains("Caldo de Feijao", lista);
            // A unit picked while the list is filtered stays picked after the filter is cleared,
            // so CANCELAR FICHAS still cancels it.
            s.Run("type pesquisar feijao", "tap 0001 Caldo de Feijao", "type pesquisar", "tap CANCELAR FICHAS", "answer Sim", "answer OK");
            Assert.DoesNotContain("Caldo de Feijao", s.Run("show"));
        }

        [Fact]
        public void J08_ReprintTheLastSale()
        {
            using var s = Session.Pdv();
            s.Sell("Caldos", "Debito", "Caldo Verde");
            s.Run("answer OK", "tap Relatórios", "tap REIMPRIMIR", "answer Sim");
            // Reprinting needs Sim and then a password; 3333 is accepted. The copy names the
            // manager tied to that password.
            Assert.Contains("Pedido reimpresso com sucesso!", s.Run("answer 3333"));
            Assert.Contains("### REIMPRESSAO ###", s.Printed());
            Assert.Contains("GERENTE: Gerente Maria", s.Printed());
        }

        [Fact]
        public void J09_LocalCashReport()
        {
            using var s = Session.Pdv();
            s.Sell("Caldos", "Dinheiro", "Caldo Verde", "Caldo Verde");
            var tela = s.Run("answer OK", "tap Admin", "answer 3333", "tap RELATÓRIO LOCAL", "show");
            // The local report groups units by product with a count: two Caldo Verde give 0002.
            // Paid sales sum to 2 × 12,00 = 24,00.
            Assert.Contains("0002 Caldo Verde", tela);
            Assert.Contains("label: Vendas (R$):\nlabel: R$ 24,00", tela);
            Assert.Contains("Relatório impresso com sucesso!", s.Run("tap Imprimir", "answer Sim"));
            // The printed summary puts that total under DINHEIRO, the form used.
            Assert.Matches(@"RESUMO DE CAIXA[\s\S]*DINHEIRO\s+R\$ 24,00", s.Printed());
            Assert.Contains("page: Admin", s.Run("answer OK", "tap Fechar"));
        }

        [Fact]
        public void J10_AdminSettingsAndCash()
        {
            using var s = Session.Pdv();
            // The settings are changed and saved, and Admin is then opened again to show they were
            // stored.
            s.Run("tap Admin", "answer 3333", "tap Ativar modo ambulante", "type textSenha 7", "type textLetra b", "pick Ficha Aeroporto");
            Assert.Contains("Alterações salvas com sucesso!", s.Run("tap Salvar"));
            var tela = s.Run("answer OK", "tap Admin", "answer 3333", "show");
            Assert.Contains("check Ativar modo ambulante: on", tela);
            Assert.Contains("entry textSenha: 7", tela);
            // The production letter is stored in upper case: b comes back as B.
            Assert.Contains("entry textLetra: B", tela);
            Assert.Contains("picker Ficha: Aeroporto", tela);

            // Suprimento adds to cash on hand. With no sales, 10 makes 10,00 available.
            Assert.Contains("label: R$ 10,00", s.Run("tap Suprimento (+)", "answer 10", "show"));
            // Sangria refuses input that is not a number, and any amount above what is on hand:
            // 10,01 against 10,00.
            Assert.Contains("Informe um valor válido!", s.Run("tap Sangria (-)", "answer abc"));
            Assert.Contains("Não há este valor disponível!", s.Run("answer OK", "tap Sangria (-)", "answer 10,01"));
            // Withdrawing the full 10 asks for confirmation, then offers a second copy. Sim prints
            // it, so the slips read 1a VIA and 2a VIA.
            Assert.Contains("Deseja imprimir a 2ª via?", s.Run("answer OK", "tap Sangria (-)", "answer 10", "answer Sim"));
            s.Run("answer Sim");
            Assert.Contains("1a VIA", s.Printed());
            Assert.Contains("2a VIA", s.Printed());
            // Settings.Sangria keeps the total withdrawn. At 10,00 nothing is left, so even 1 is
            // refused.
            Assert.Equal(10m, Settings.Sangria);
            Assert.Contains("Não há este valor disponível!", s.Run("tap Sangria (-)", "answer 1"));
        }

        [Fact]
        public void J11_SendSales()
        {
            using var s = Session.Pdv();
            s.Sell("Caldos", "Dinheiro", "Caldo Verde");
            s.Run("answer OK");
            s.Sell("Bebidas", "Debito", "Agua");
            // Sending marks every local sale as Enviado.
            Assert.Contains("Vendas enviadas com sucesso!", s.Run("answer OK", "tap Admin", "answer 3333", "tap ENVIAR DADOS", "answer Sim"));
            Assert.All(App.db.All<Venda>(), x => Assert.True(x.Enviado));
            // The server's summary for OperadorId 1 over the hour around now totals 12,00 + 4,00 =
            // 16,00.
            var servidor = s.Post("buscar/vendas/", new { OperadorId = 1, DataInicio = DateTime.Now.AddHours(-1), DataTermino = DateTime.Now.AddHours(1) });
            Assert.Equal(16m, servidor.GetProperty("Vendas").GetDecimal());
            // A second send finds nothing left to send.
            Assert.Contains("Nenhuma venda para enviar!", s.Run("answer OK", "tap ENVIAR DADOS"));
        }

        [Fact]
        public void J12_GeneralReport()
        {
            using var s = Session.Pdv();
            s.Sell("Caldos", "Credito", "Caldo Verde", "Caldo de Feijao");
            // The sales are sent before RELATÓRIO GERAL is opened, and Periodo then sets its range
            // to an hour on either side of now.
            s.Run("answer OK", "tap Admin", "answer 3333", "tap ENVIAR DADOS", "answer Sim", "answer OK", "tap RELATÓRIO GERAL");
            s.Run(Session.Periodo);
            Assert.Contains("Imprimir relatório?", s.Run("tap BUSCAR"));
            Assert.Contains("Relatório impresso com sucesso!", s.Run("answer Sim"));
            var impresso = s.Printed();
            Assert.Contains("RELATORIO GERAL", impresso);
            Assert.Contains("0001 Caldo Verde", impresso);
            // Credito totals 12,00 + 10,50 = 22,50.
            Assert.Matches(@"CREDITO\s+R\$ 22,50", impresso);
        }

        [Fact]
        public void J13_CloseTheRegister()
        {
            using var s = Session.Pdv();
            s.Sell("Caldos", "Dinheiro", "Caldo Verde");
            // Closing the register is refused while any sale is unsent.
            Assert.Contains("Envie as vendas realizadas para o servidor antes de fechar o caixa.", s.Run("answer OK", "tap Admin", "answer 3333", "tap FECHAMENTO DE CAIXA"));
            s.Run("answer OK", "tap ENVIAR DADOS", "answer Sim", "answer OK", "tap FECHAMENTO DE CAIXA");
            Assert.Contains("Deseja imprimir a 2ª via?", s.Run("answer Sim"));
            // After closing, the app is on Login with no menu, local sales are deleted and
            // Settings.Logado is off.
            var login = s.Run("answer Não", "show");
            Assert.Contains("page: Login", login);
            Assert.DoesNotContain("menu:", login);
            Assert.Contains("FECHAMENTO CAIXA", s.Printed());
            Assert.Empty(App.db.All<Venda>());
            Assert.False(Settings.Logado);
        }

        [Fact]
        public void J14_PrinterSettings()
        {
            using var s = new Session();
            s.SignIn("operador");
            // The app refuses this printer even though the phone lists it as paired.
            Assert.Contains("Este dispositivo não está permitido!", s.Connect(mac: Session.Estranha, nome: "Estranha"));
            s.Run("answer OK");
            s.Connect();
            s.Run("tap Configurações", "tap Testar");
            Assert.Contains("IMPRESSORA OK!!!", s.Printed());
            Assert.Contains("Impressora desconectada com sucesso!", s.Run("tap Desconectar"));
            // Disconnecting clears the saved MAC.
            Assert.Null(Settings.MAC);

            s.Run("answer OK", "tap Vender", "tap Caldos", "tap Caldo Verde", "tap Configurações");
            // The print mode cannot change while the cart holds items, and the setting stays off.
            Assert.Contains("Finalize o pedido ou limpe o carrinho antes de mudar o modo de impressão.", s.Run("tap Ativar senha de produção"));
            Assert.DoesNotContain("alert:", s.Run("answer OK"));
            Assert.False(Settings.AtivarSenhaProducao);
        }

        [Fact]
        public void J15_SyncPasswordsAndPrinters()
        {
            using var s = new Session();
            s.SignIn("operador");
            // The passwords are deleted locally first, so their return proves the sync fetched
            // them.
            App.db.RemoveAllAsync<SenhaAdmin>().Wait();
            Assert.Contains("Deseja sincronizar as senhas e impressoras?", s.Run("tap Sincronizar"));
            s.Run("answer Sim");
            Assert.Equal(new[] { "2222", "3333" }, App.db.All<SenhaAdmin>().Select(x => x.Senha).OrderBy(x => x));
            Assert.Single(App.db.All<Impressora>());

            // The ticket-office home screen has the same sync, labelled SINCRONIZAR.
            s.Run("tap Sair", "answer Sim");
            s.SignIn("bilheteria");
            App.db.RemoveAllAsync<SenhaAdmin>().Wait();
            s.Run("tap SINCRONIZAR", "answer Sim");
            Assert.Equal(new[] { "2222", "3333" }, App.db.All<SenhaAdmin>().Select(x => x.Senha).OrderBy(x => x));
        }

        [Fact]
        public void J16_SignOut()
        {
            using var s = Session.Pdv();
            s.Sell("Caldos", "Dinheiro", "Caldo Verde");
            // Signing out is refused while any sale is unsent.
            Assert.Contains("Envie as vendas realizadas para o servidor antes de sair.", s.Run("answer OK", "tap Sair"));
            s.Run("answer OK", "tap Admin", "answer 3333", "tap ENVIAR DADOS", "answer Sim", "answer OK", "tap Sair");
            Assert.Contains("page: Login", s.Run("answer Sim"));
            // Signing out deletes local sales. Signing in again reloads the two categories.
            Assert.Empty(App.db.All<Venda>());
            Assert.Contains("page: Categorias", s.SignIn("operador"));
            Assert.Equal(2, App.db.All<Categoria>().Count);
        }

        [Fact]
        public void J17_SellTickets()
        {
            using var s = new Session();
            s.SignIn("bilheteria");
            Assert.Equal(2, App.db.All<SenhaAdmin>().Count);
            // The ticket office prints on its own printer, found by that printer's MAC and name.
            s.Connect("CONFIGURAÇÕES", Session.Bilheteria, "Impressora Bilheteria");
            // Each + adds one ticket of the chosen sector, two here.
            s.Run("tap EVENTOS", "tap Festival de Verao", "tap Setor: Pista", "tap +", "tap +", "pick Forma Dinheiro");
            Assert.Contains("Venda finalizada com sucesso!", s.Run("tap Confirmar", "answer Sim"));
            var impresso = s.Printed(Session.Bilheteria);
            // One slip per ticket: Pista appears exactly twice.
            Assert.Equal(2, impresso.Split("Pista").Length - 1);
            Assert.Contains("R$ 50,00", impresso);
            s.Run("answer OK", "tap Setor: Pista", "tap +", "pick Forma Cortesia");
            // A courtesy ticket refuses 2222 and accepts 3333. Its slip names the manager in upper
            // case.
            Assert.Contains("Senha incorreta!", s.Run("tap Confirmar", "answer Sim", "answer 2222"));
            Assert.Contains("Venda finalizada com sucesso!", s.Run("answer OK", "tap Confirmar", "answer Sim", "answer 3333"));
            Assert.Contains("GERENTE: GERENTE MARIA", s.Printed(Session.Bilheteria));
            var relatorio = s.Post("buscar/vendas_ingressos/", new { OperadorId = 2, EventoId = 1, DataInicio = DateTime.Today.AddDays(-1), DataTermino = DateTime.Today.AddDays(1) });
            Assert.Equal(2, relatorio[0].GetProperty("Quantidade").GetInt32());
        }

        [Fact]
        public void J18_TicketSalesReport()
        {
            using var s = new Session();
            // These two sales are posted straight to the server before the app signs in, so the
            // report has data without any sales made on screen.
            s.Post("enviar/vendas_ingressos/", new { IngressoId = 2, Qnt = 3, OperadorId = 2, DispositivoId = "x", FormaPagamento = 1 });
            s.Post("enviar/vendas_ingressos/", new { IngressoId = 1, Qnt = 1, OperadorId = 2, DispositivoId = "x", GerenteId = 2, FormaPagamento = 3 });
            s.SignIn("bilheteria");
            s.Connect("CONFIGURAÇÕES", Session.Bilheteria, "Impressora Bilheteria");
            s.Run("tap EVENTOS", "tap Festival de Verao > RELATÓRIO");
            s.Run(Session.Periodo);
            Assert.Contains("Relatório impresso com sucesso!", s.Run("tap BUSCAR", "answer Sim"));
            var impresso = s.Printed(Session.Bilheteria);
            // 0003 Camarote at 360,00 means three tickets at 360 / 3 = 120,00 each.
            Assert.Matches(@"0003 Camarote\s+R\$ 360,00", impresso);
            Assert.Contains("CORTESIAS", impresso);
            Assert.Contains("0001 Pista", impresso);
        }

        [Fact]
        public void J19_CheckATicket()
        {
            using var s = new Session();
            // The first entry of each answer's Data carries the Codigo to scan and the Numero the
            // screen shows.
            var pista = s.Post("enviar/vendas_ingressos/", new { IngressoId = 1, Qnt = 1, OperadorId = 2, DispositivoId = "x", FormaPagamento = 0 })[0];
            var imprensa = s.Post("enviar/vendas_ingressos/", new { IngressoId = 3, Qnt = 1, OperadorId = 2, DispositivoId = "x", FormaPagamento = 0 })[0];
            s.SignIn("portaria");
            // Each check opens VALIDAR INGRESSO again, scans the code and reads the result.
            string Validar(string codigo) => s.Run("tap VALIDAR INGRESSO", $"scan {codigo}", "show");

            var valido = Validar(pista.GetProperty("Codigo").GetString());
            Assert.Contains("label: VÁLIDO", valido);
            Assert.Contains("label: Pista", valido);
            Assert.Contains(pista.GetProperty("Numero").GetString(), valido);
            // Scanning the same code again reads as used. An unknown code reads as not found, and
            // the IngressoId 3 ticket reads as disabled.
            Assert.Contains("label: JÁ UTILIZADO", Validar(pista.GetProperty("Codigo").GetString()));
            Assert.Contains("label: NÃO ENCONTRADO", Validar("desconhecido"));
            Assert.Contains("label: DESABILITADO", Validar(imprensa.GetProperty("Codigo").GetString()));
        }
    }
}
