/*
 * Entity Framework Core context that maps each model class to a table and seeds the lookup rows
 * for locations, companies, departments and designations. Program.cs creates the schema with
 * EnsureCreated, which also inserts the HasData rows. Seeded IDs start at 1, so the sign-up
 * placeholder country with ID 0 never collides with a stored row.
 */
using Microsoft.EntityFrameworkCore;
using Mutual_Transfer_Project.Models;

namespace Mutual_Transfer_Project.Data
{
    public class ApplicationDbContext : DbContext
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// The controllers query _context.User and _context.Employees under these exact names.
        /// </summary>
        public DbSet<User> User { get; set; }
        public DbSet<Employee> Employees { get; set; }
        public DbSet<Company> Companies { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<Province> Provinces { get; set; }
        public DbSet<City> Cities { get; set; }
        public DbSet<Department> Departments { get; set; }
        public DbSet<Designation> Designations { get; set; }
        public DbSet<MutualTransferRequest> MutualTransferRequests { get; set; }
        public DbSet<Message> Messages { get; set; }
        public DbSet<Transfer> Transfers { get; set; }

        // Nothing in the program adds these rows, so a few of each ship here.
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Seed rows need explicit IDs, and each child names its parent by them: provinces
            // point at country 1, cities at provinces 1 and 2, companies at cities 1 to 3.
            modelBuilder.Entity<Country>().HasData(new Country { ID = 1, Title = "Pakistan" });
            modelBuilder.Entity<Province>().HasData(
                new Province { ID = 1, Title = "Punjab", CountryId = 1 },
                new Province { ID = 2, Title = "Sindh", CountryId = 1 });
            modelBuilder.Entity<City>().HasData(
                new City { ID = 1, Title = "Lahore", ProvinceId = 1 },
                new City { ID = 2, Title = "Multan", ProvinceId = 1 },
                new City { ID = 3, Title = "Karachi", ProvinceId = 2 });
            // Employee.CompanyId must match one of these IDs; an unknown value such as 999 fails
            // the foreign key on save.
            modelBuilder.Entity<Company>().HasData(
                new Company { ID = 1, Title = "Punjab Bank Lahore", CityId = 1 },
                new Company { ID = 2, Title = "Punjab Bank Multan", CityId = 2 },
                new Company { ID = 3, Title = "Sindh Bank Karachi", CityId = 3 });
            // IDs 1 and 2 are the values the sign-up form can post as DepartmentId and
            // DesignationId.
            modelBuilder.Entity<Department>().HasData(
                new Department { ID = 1, Title = "Accounts" },
                new Department { ID = 2, Title = "Operations" });
            modelBuilder.Entity<Designation>().HasData(
                new Designation { ID = 1, Title = "Officer" },
                new Designation { ID = 2, Title = "Manager" });
        }
    }
}
