/*
 * Sets up migrations for IntegradorDbContext so that they run only by hand, under a fixed context
 * key and with a very long command timeout. Seed stages all 27 Brazilian federative units through
 * AddOrUpdate and writes them with a single SaveChanges.
 */
using System.Data.Entity.Migrations;
using MiveMex.DB;
using MiveMex.DB.Model;


namespace MiveMex.Migrations
{
    public class Configuration : DbMigrationsConfiguration<IntegradorDbContext>
    {
        public Configuration()
        {
            // Model changes are applied only through explicit migration classes, never inferred at
            // update time.
            AutomaticMigrationsEnabled = false;
            // EF6 stores this key with each migration history row, and it must match the existing
            // rows for applied migrations to be recognised.
            ContextKey = "MiveMex.DB.IntegradorDbContext";


            // The value is in seconds, about 11.6 days (1,000,000 / 86,400), so long migrations
            // are not cut off by a timeout.
            this.CommandTimeout = 1000000;
        }

        /// <summary>
        /// Each call to AddOrUpdate without a key expression matches existing rows by the entity's
        /// primary key. Running Seed again therefore updates those rows instead of only inserting.
        /// </summary>
        protected override void Seed(IntegradorDbContext context)
        {
            base.Seed(context);

            // Every AddOrUpdate call only stages its entity in the context, and nothing reaches
            // the database until SaveChanges at the end.
            context.Estado.AddOrUpdate(new []
            {
                new Estado("AC", "Acre"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("AL", "Alagoas"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("AM", "Amazonas"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("AP", "Amapá"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("BA", "Bahia"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("CE", "Ceará"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("DF", "Distrito Federal"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("ES", "Espirito Santo"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("GO", "Goias"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("MA", "Maranhão"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("MG", "Minas Gerais"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("MS", "Mato Grosso do Sul"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("MT", "Mato Grosso"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("PA", "Pará"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("PB", "Paraíba"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("PE", "Pernambuco"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("PI", "Piauí"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("PR", "Paraná"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("RJ", "Rio de Janeiro"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("RN", "Rio Grande do Norte"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("RO", "Rondônia"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("RR", "Roraima"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("RS", "Rio Grande do Sul"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("SC", "Santa Catarina"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("SE", "Sergipe"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("SP", "São Paulo"),
            });

            context.Estado.AddOrUpdate(new[]
            {
                new Estado("TO", "Tocantins"),
            });

            // All staged states are written in one SaveChanges call. If it fails, none of these
            // changes are saved.
            context.SaveChanges();
        }
    }
}
