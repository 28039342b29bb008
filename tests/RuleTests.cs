/*
 * Checks the rules the jobs rest on. Like the job tests, these drive the app through Session, but
 * they also set Settings fields and change App.db directly to reach cases the screens would take
 * long to build. Ticket cuts one sale's printout out of the printer file, and Count counts literal
 * occurrences in it. Values such as the production number and the amount withdrawn carry from one
 * step to the next within a test, so each test's order matters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using Xunit;

namespace CaldaRio.Tests
{
    using App = CaldaRio.App.App;

    /// <summary>
    /// The rules the jobs rest on: ticket layouts, production numbers, cash ceilings, passwords, report totals
    /// and the printer's connection.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Regex.Escape makes $, / and the like literal. Matches do not overlap.
        /// </summary>
        static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        /// <summary>
        /// Sells, and returns what the printer got for that sale alone.
        /// </summary>
        static string Ticket(Session s, Func<string> sell)
        {
            // Ticket relies on the printer file being appended to, so its length before the sale
            // marks where this sale's output starts. A missing file reads as empty, length 0.
            var before = s.Printed().Length;
            Assert.Contains("Pedido finalizado com sucesso!", sell());
            // The success alert is closed so the next sale starts from a clear screen.
            s.Run("answer OK");
            return s.Printed().Substring(before);
        }

        [Fact]
        public void TicketLayouts_FollowTipoDeFichaModoAmbulanteAndSenhaDeProducao()
        {
            using var s = Session.Pdv();
            Settings.AtivarSenhaProducao = true;
            Settings.LetraProducao = "A";
            Settings.SenhaProducao = 7;

            // One ticket a unit, each with its production copy, numbered across the order.
            var porUnidade = Ticket(s, () => s.Sell("Caldos", "Dinheiro", "Caldo Verde", "Caldo Verde", "Caldo Verde"));
            // Three units print three tickets and three production copies. 2/3 appears on the
            // second ticket and its copy, and 0007A on all six. The counter then moves to 8: once
            // per sale, not per unit.
            Assert.Equal(2, Count(porUnidade, "2/3"));
            Assert.Equal(3, Count(porUnidade, "PRODUCAO"));
            Assert.Equal(6, Count(porUnidade, "0007A"));
            Assert.Equal(8, Settings.SenhaProducao);

            // Modo ambulante: one slip for the order and its production copy; a courtesy shows the manager.
            Settings.AtivarModoAmbulante = true;
            // In modo ambulante, the two units share one slip and its production copy, both
            // numbered 0008A. Password 3333 puts Gerente Maria on both, and the stored sale gets
            // GerenteId 2, still with a row per unit.
            var ambulante = Ticket(s, () => s.Sell("Caldos", "Cortesia", "Caldo Verde", "Caldo Verde") + s.Run("answer 3333"));
            Assert.Equal(2, Count(ambulante, "02 Caldo Verde"));
            Assert.Equal(2, Count(ambulante, "CORTESIA"));
            Assert.Equal(2, Count(ambulante, "GERENTE: Gerente Maria"));
            Assert.Equal(2, Count(ambulante, "0008A"));
            Assert.Equal(2, App.db.All<Venda>(x => x.GerenteId == 2).Single().VendaProduto.Count);

            // Aeroporto: one itemised receipt with the total, and no production number.
            Settings.TipoFicha = CaldaRio.App.Utils.TipoFicha.Aeroporto;
            Settings.AtivarSenhaProducao = false;
            // The receipt lists 2 × 4,00 = 8,00 and the same total. With production numbers off,
            // the counter stays at 9, where the previous sale left it.
            var aeroporto = Ticket(s, () => s.Sell("Bebidas", "Debito", "Agua", "Agua"));
            Assert.Matches(@"02 Agua\s+R\$ 8,00", aeroporto);
            Assert.Matches(@"TOTAL\s+R\$ 8,00", aeroporto);
            Assert.DoesNotContain("SENHA", aeroporto);
            Assert.Equal(9, Settings.SenhaProducao);
        }

        [Fact]
        public void SenhaDeProducao_AdvancesOncePerStoredSale()
        {
            using var s = Session.Pdv();
            Settings.AtivarSenhaProducao = true;
            Settings.SenhaProducao = 5;
            // Without a menu there is no logo or footer, so printing fails after the sale is stored.
            App.db.RemoveAllAsync<Cardapio>().Wait();
            Assert.Contains("Erro ao imprimir!", s.Sell("Caldos", "Dinheiro", "Caldo Verde"));
            // The stored sale is closed, so it cannot be confirmed again under the same number.
            Assert.Contains("page: Categorias", s.Run("answer OK"));
            Assert.Single(App.db.All<Venda>());
            // The number is spent once the sale is stored, 5 to 6, even though printing failed,
            // and the order list is cleared.
            Assert.Equal(6, Settings.SenhaProducao);
            Assert.Empty(CaldaRio.App.Views.ListaPedidos.Pedidos);
        }

        [Fact]
        public void Sangria_IsLimitedToPaidSalesPlusSuprimento()
        {
            using var s = Session.Pdv();
            s.Sell("Bebidas", "Dinheiro", "Agua");
            s.Run("answer OK");
            s.Sell("Bebidas", "Cortesia", "Refrigerante");
            s.Run("answer 3333", "answer OK", "tap Admin", "answer 3333");
            // Agua paid in cash puts 4,00 on hand, and the courtesy adds nothing. So 4,01 is
            // refused and 4 accepted.
            Assert.Contains("Não há este valor disponível!", s.Run("tap Sangria (-)", "answer 4,01"));
            Assert.Contains("Confirmar a retirada?", s.Run("answer OK", "tap Sangria (-)", "answer 4"));
            // Sim confirms the withdrawal and Não declines the second copy.
            s.Run("answer Sim", "answer Não");
            Assert.Equal(4m, Settings.Sangria);
        }

        [Fact]
        public void Passwords_OpenOnlyWhatTheirTypeOpens()
        {
            using var s = new Session();
            s.SignIn("operador");
            // 2222 opens only Cancelamento and 3333 only Admin. Each is refused at the other's
            // screen.
            Assert.Contains("Senha incorreta!", s.Run("tap Admin", "answer 2222"));
            Assert.Contains("Senha incorreta!", s.Run("answer OK", "tap Cancelamento", "answer 3333"));
            Assert.Contains("page: Cancelamento", s.Run("answer OK", "tap Cancelamento", "answer 2222"));
            Assert.Contains("page: Admin", s.Run("tap Admin", "answer 3333"));
        }

        [Fact]
        public void Reports_TotalSalesCourtesiesAndCancellationsApart()
        {
            using var s = Session.Pdv();
            s.Sell("Caldos", "Dinheiro", "Caldo Verde");
            s.Run("answer OK");
            s.Sell("Bebidas", "Debito", "Agua");
            s.Run("answer OK");
            s.Sell("Bebidas", "Cortesia", "Refrigerante");
            // Caldo Verde in cash is 12,00, and Agua by debit is 4,00, then cancelled with 2222.
            // Refrigerante as a courtesy with 3333 is 6,00.
            s.Run("answer 3333", "answer OK", "tap Cancelamento", "answer 2222", "tap 0002 Agua", "tap CANCELAR FICHAS", "answer Sim", "answer OK");

            var local = s.Run("tap Admin", "answer 3333", "tap RELATÓRIO LOCAL", "show");
            Assert.Contains("0001 Caldo Verde", local);
            Assert.Contains("0001 Refrigerante", local);
            Assert.DoesNotContain("Agua", local);
            // Cancelled units drop out of the product lines. Courtesies and cancellations are
            // totalled apart from sales.
            Assert.Contains("label: Cortesias (R$):\nlabel: R$ 6,00\nlabel: Cancelamentos vendas (R$):\nlabel: R$ 4,00", local);

            s.Run("tap Fechar", "tap ENVIAR DADOS", "answer Sim", "answer OK");
            var servidor = s.Post("buscar/vendas/", new { OperadorId = 1, DataInicio = DateTime.Today.AddDays(-1), DataTermino = DateTime.Today.AddDays(1) });
            // After sending, the server reports sales of 12, all in cash. Debit is 0 because its
            // only sale was cancelled, courtesy is 6, and there is one cancellation worth 4.
            Assert.Equal((12m, 12m, 0m, 6m, 4m, 1), (servidor.GetProperty("Vendas").GetDecimal(), servidor.GetProperty("Dinheiro").GetDecimal(),
                servidor.GetProperty("Debito").GetDecimal(), servidor.GetProperty("Cortesia").GetDecimal(),
                servidor.GetProperty("Cancelado").GetDecimal(), servidor.GetProperty("QntCancelados").GetInt32()));

            s.Run("tap FECHAMENTO DE CAIXA", "answer Sim", "answer Não");
            var fechamento = s.Printed();
            Assert.Matches(@"DINHEIRO\s+R\$ 12,00", fechamento);
            Assert.Matches(@"DEBITO\s+R\$ 0,00", fechamento);
            // The closing slip lists the cancelled Agua with its value.
            Assert.Matches(@"0001 Agua\s+R\$ 4,00", fechamento);
        }

        [Fact]
        public void ConectarImpressora_ReconnectsTheSavedPrinterOnly()
        {
            using var s = Session.Pdv();
            // A printer that dropped is connected again before the sale is stored.
            App.device.Disconnect().Wait();
            Assert.Contains("Pedido finalizado com sucesso!", s.Sell("Caldos", "Credito", "Caldo Verde"));

            // A saved MAC that is no longer paired finds nothing: no connection, no alert.
            Settings.MAC = "11:11:11:11:11:11";
            // The restart reads the changed MAC from the same data folder at launch.
            s.Restart();
            Assert.DoesNotContain("alert:", s.Started);
            Assert.Null(App.device);
            Assert.Contains("label: Offline", s.Run("tap Configurações", "show"));
        }
    }
}
