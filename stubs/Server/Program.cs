// Stand-in for the CaldaRio back-end HTTP API: in-memory server seeded from seed.json.
using System.Text.Json;

namespace CaldaRio.Server
{
    public static class Server
    {
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");

        public static async Task Main(string[] args)
        {
            var app = await StartAsync(args.Length > 0 ? int.Parse(args[0]) : 5080);
            await app.WaitForShutdownAsync();
        }

        public static async Task<WebApplication> StartAsync(int port)
        {
            var json = new JsonSerializerOptions { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true };
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), json)!;
            var vendas = new List<Venda>();
            var bilhetes = new List<Bilhete>();

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            app.Urls.Add($"http://127.0.0.1:{port}");

            bool Operador(int id) => seed.Usuarios.Any(u => u.Id == id);
            string Url(HttpContext ctx, string nome) => $"http://{ctx.Request.Host}/imagens/{nome}.png";

            app.MapPost("auth/login", (Usuario r) =>
            {
                var u = seed.Usuarios.FirstOrDefault(u => string.Equals(u.Login, r.Login, StringComparison.OrdinalIgnoreCase) && u.Senha == r.Senha);
                return u == null ? Erro("Usuário ou senha inválidos.") : Ok(u with { DispositivoId = r.DispositivoId });
            });

            app.MapGet("buscar/senhas", (int id) =>
                Operador(id) ? Ok(seed.Senhas.Where(s => s.OperadorId == id)) : Erro("Operador não encontrado."));

            app.MapGet("buscar/impressoras", (int id) =>
                Operador(id) ? Ok(seed.Impressoras.Where(i => i.OperadorId == id)) : Erro("Operador não encontrado."));

            app.MapGet("buscar/produtos", (HttpContext ctx, int id) =>
            {
                var c = seed.Cardapios.FirstOrDefault(c => c.OperadorId == id);
                return c == null ? Erro("Cardápio não encontrado para o operador.") : Ok(c with
                {
                    UrlImagem = Url(ctx, c.UrlImagem),
                    Categorias = c.Categorias.Select(k => k with
                    {
                        UrlImagem = Url(ctx, k.UrlImagem),
                        Produtos = k.Produtos.Select(p => p with { UrlImagem = Url(ctx, p.UrlImagem) }).ToList()
                    }).ToList()
                });
            });

            app.MapGet("buscar/eventos", (HttpContext ctx, int id) =>
                Operador(id)
                    ? Ok(seed.Eventos.Where(e => e.OperadorId == id).Select(e => new
                    {
                        e.Id, e.Nome, e.Local, e.Data, UrlImagem = Url(ctx, e.UrlImagem), Imagem = Url(ctx, e.UrlImagem), e.Rodape1, e.Rodape2, e.Rodape3
                    }))
                    : Erro("Operador não encontrado."));

            app.MapGet("buscar/ingressos", (int evento_id) =>
            {
                var e = seed.Eventos.FirstOrDefault(e => e.Id == evento_id);
                return e == null ? Erro("Evento não encontrado.") : Ok(e.Ingressos);
            });

            app.MapGet("imagens/{nome}", (string nome) => Results.Bytes(Png, "image/png"));

            app.MapPost("enviar/vendas_individual", (Venda v) =>
            {
                lock (vendas)
                {
                    vendas.Add(v);
                }
                return Ok(null);
            });

            app.MapPost("buscar/vendas", (RelatorioFichaRequest r) =>
            {
                List<(Venda V, VendaProduto I)> itens;
                lock (vendas)
                {
                    itens = vendas.Where(v => v.OperadorId == r.OperadorId && v.DataVenda >= r.DataInicio && v.DataVenda <= r.DataTermino)
                        .SelectMany(v => (v.VendaProduto ?? []).Select(i => (v, i))).ToList();
                }
                List<(Venda V, VendaProduto I)> Sel(bool ativo, bool cortesia) =>
                    itens.Where(x => x.I.Status == ativo && (x.V.FormaPagamento == 3) == cortesia).ToList();
                object Lista(List<(Venda V, VendaProduto I)> l) => l.GroupBy(x => (x.I.Nome, x.I.Descricao))
                    .Select(g => new { g.Key.Nome, g.Key.Descricao, Quantidade = g.Count(), PrecoTotal = g.Sum(x => x.I.Preco) }).ToList();
                decimal Total(List<(Venda V, VendaProduto I)> l) => l.Sum(x => x.I.Preco);
                var ok = Sel(true, false);
                var cort = Sel(true, true);
                var canc = Sel(false, false);
                var cortCanc = Sel(false, true);
                return Ok(new
                {
                    ListaVendas = Lista(ok), ListaCortesias = Lista(cort), ListaCancelados = Lista(canc), ListaCortesiasCanceladas = Lista(cortCanc),
                    Dinheiro = Total(ok.Where(x => x.V.FormaPagamento == 0).ToList()),
                    Debito = Total(ok.Where(x => x.V.FormaPagamento == 1).ToList()),
                    Credito = Total(ok.Where(x => x.V.FormaPagamento == 2).ToList()),
                    Vendas = Total(ok), Cortesia = Total(cort), Cancelado = Total(canc), CortesiaCancelada = Total(cortCanc),
                    QntVendas = ok.Count, QntCortesias = cort.Count, QntCancelados = canc.Count, QntCortesiaCancelada = cortCanc.Count
                });
            });

            app.MapPost("enviar/vendas_ingressos", (VendaIngressoRequest r) =>
            {
                var e = seed.Eventos.FirstOrDefault(e => e.Ingressos.Any(i => i.Id == r.IngressoId));
                if (e == null)
                {
                    return Erro("Ingresso não encontrado.");
                }
                var novos = new List<Bilhete>();
                lock (bilhetes)
                {
                    for (var n = 0; n < r.Qnt; n++)
                    {
                        var b = new Bilhete(Guid.NewGuid().ToString("N"), (bilhetes.Count(x => x.Evento == e) + 1).ToString("D6"), DateTime.Now,
                            e, e.Ingressos.First(i => i.Id == r.IngressoId), r.OperadorId, r.FormaPagamento);
                        bilhetes.Add(b);
                        novos.Add(b);
                    }
                }
                return Ok(novos.Select(b => new { b.Codigo, b.Numero, b.DataVenda }));
            });

            app.MapPost("buscar/vendas_ingressos", (RelatorioIngressoRequest r) =>
            {
                lock (bilhetes)
                {
                    return Ok(bilhetes.Where(b => b.OperadorId == r.OperadorId && b.Evento.Id == r.EventoId && b.DataVenda >= r.DataInicio && b.DataVenda <= r.DataTermino)
                        .GroupBy(b => (b.Ingresso.Setor, b.Ingresso.Observacao, b.FormaPagamento))
                        .Select(g => new { g.Key.Setor, g.Key.Observacao, g.Key.FormaPagamento, Quantidade = g.Count(), Total = g.Sum(b => b.Ingresso.Preco) }).ToList());
                }
            });

            app.MapPost("validar/ingresso", (ValidarIngressoRequest r) =>
            {
                lock (bilhetes)
                {
                    var b = bilhetes.FirstOrDefault(b => b.Codigo == r.Codigo);
                    var status = b == null ? 2 : !b.Ingresso.Habilitado ? 3 : b.Usado ? 1 : 0;
                    if (status == 0)
                    {
                        b!.Usado = true;
                    }
                    return Ok(new { Status = status, b?.Numero, b?.Ingresso.Setor });
                }
            });

            await app.StartAsync();
            return app;
        }

        static Resposta Ok(object? data) => new(true, null, data);

        static Resposta Erro(string mensagem) => new(false, mensagem, null);
    }

    record Resposta(bool IsSuccess, string? Message, object? Data);

    record Seed(List<Usuario> Usuarios, List<SenhaAdmin> Senhas, List<Impressora> Impressoras, List<Cardapio> Cardapios, List<Evento> Eventos);

    record Usuario(int Id, string Login, string Senha, string Nome, string DispositivoId, int Tipo);

    record SenhaAdmin(int Id, int OperadorId, string Nome, string Senha, int Tipo);

    record Impressora(int Id, int OperadorId, string Nome, string MAC);

    record Cardapio(int Id, int OperadorId, string Nome, string UrlImagem, string Rodape1, string Rodape2, string Rodape3, List<Categoria> Categorias);

    record Categoria(int Id, int OperadorId, string Nome, string UrlImagem, List<Produto> Produtos);

    record Produto(int Id, int OperadorId, int CategoriaId, string Nome, string Descricao, decimal Preco, string UrlImagem, bool PossuiSenha);

    record Evento(int Id, int OperadorId, string Nome, string Local, DateTime Data, string UrlImagem, string Rodape1, string Rodape2, string Rodape3, List<Ingresso> Ingressos);

    record Ingresso(int Id, string Setor, string Observacao, decimal Preco, DateTime? Data, bool ExibirData, bool ImprimirImagem, bool ImprimirQrCode, bool Habilitado);

    record Venda(DateTime DataVenda, int FormaPagamento, int OperadorId, List<VendaProduto>? VendaProduto);

    record VendaProduto(string Nome, string Descricao, decimal Preco, bool Status);

    record RelatorioFichaRequest(int OperadorId, DateTime DataInicio, DateTime DataTermino);

    record VendaIngressoRequest(int IngressoId, int Qnt, int OperadorId, string DispositivoId, int? GerenteId, int FormaPagamento);

    record RelatorioIngressoRequest(int OperadorId, int EventoId, DateTime DataInicio, DateTime DataTermino);

    record ValidarIngressoRequest(int OperadorId, string DispositivoId, string Codigo);

    record Bilhete(string Codigo, string Numero, DateTime DataVenda, Evento Evento, Ingresso Ingresso, int OperadorId, int FormaPagamento)
    {
        public bool Usado { get; set; }
    }
}
