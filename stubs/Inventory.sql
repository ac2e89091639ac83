-- Stand-in for the sibling product ZALVOTO Inventory, which can't be had here: its database, as
-- ZALVOTO Deploy uses it. The sibling would keep Computers' LastOnline current while a computer is
-- online, set CameOnline when it comes online (kept until it goes offline and comes back), and carry
-- out the requests; here one writes and reads the rows by hand (README "Inventory").
create table Computers (HostName text primary key, LastOnline datetime, CameOnline datetime);
create table ScanRequests (ScanRequestId integer primary key, HostName text not null, ScanProfileId integer, Requested datetime not null);
create table WakeRequests (WakeRequestId integer primary key, HostName text not null, Requested datetime not null);
-- HostName null: refresh all computers
create table RefreshRequests (RefreshRequestId integer primary key, HostName text, Requested datetime not null);
