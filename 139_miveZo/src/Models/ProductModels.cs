// The database sections and documents shown by the specification windows are those of the product add-in.
global using DbSectionWrapper = mpProductInsert.Models.DbSectionWrapper;
global using DocToShow = mpProductInsert.Models.DocToShow;
