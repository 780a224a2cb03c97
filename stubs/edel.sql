-- Stand-in for the hotel system's database: the tables that the program's runnable SQL reaches.
-- The export's settings query reads juridical_persons; a loaded file writes to accountcontent.
CREATE TABLE IF NOT EXISTS juridical_persons (
    id integer PRIMARY KEY,
    title varchar(255),
    hotelcity varchar(255),
    inn varchar(12)
);

CREATE TABLE IF NOT EXISTS accountcontent (
    id integer PRIMARY KEY,
    operationtypeid integer,
    debitbillid integer,
    creditbillid integer,
    operationname varchar(255),
    price numeric(15, 2),
    dateofusing date
);

INSERT INTO juridical_persons (id, title, hotelcity, inn)
VALUES (1, 'Гостиница', 'Москва', '7700000000')
ON CONFLICT (id) DO NOTHING;
