create schema if not exists balance;
create table if not exists balance.integracion(id int primary key, fec_creac timestamp, contenido text, ind_estado text, id_ref text);
create table if not exists balance.detalle(id_integracion int, cuenta text, descripcion text, debe numeric, haber numeric);
create table if not exists proceso_docs(empresa text, tipo text, proceso text, linea int, contenido text, estado text, mensaje text,
  primary key (empresa, tipo, proceso, linea));
create table if not exists comprobante(id serial primary key, empresa text, libro text, anio int, mes int, documento text, detalle text,
  fecha_emision date, tipo text, serie text, numero text, ruc text, monto numeric(14,2), estado_sunat text, observacion_ple text,
  base numeric, igv numeric);
create table if not exists checklist(id text primary key, estado text, fec_cierre timestamp);
create or replace view proceso_docs_cabecera as
  select empresa, tipo, proceso, count(*) total, count(*) filter (where estado = 'P') procesados, count(*) filter (where estado = 'E') errores
  from proceso_docs group by empresa, tipo, proceso;

create or replace function gbl_obtener_json_cabecera_proceso_docs(empresa text, tipo text, proceso text) returns setof proceso_docs_cabecera
language sql as $$ select * from proceso_docs_cabecera c where c.empresa = $1 and c.tipo = $2 and c.proceso = $3 $$;

create or replace function gbl_obtener_json_detalles_proceso_docs(empresa text, tipo text, proceso text, modo text)
returns table(linea int, contenido text, estado text, mensaje text) language sql as $$
  select d.linea, d.contenido, d.estado, d.mensaje from proceso_docs d where d.empresa = $1 and d.tipo = $2 and d.proceso = $3
  and ($4 = 'LISTADO' or d.estado = case $4 when 'PROCESO' then 'P' when 'ERRORES' then 'E' end) order by d.linea $$;

create or replace function balance_procesar_integracion(id text) returns text language plpgsql as $$
declare v_contenido jsonb; v_estado text;
begin
  select i.contenido::jsonb into v_contenido from balance.integracion i where i.id = $1::int;
  if not found then raise exception 'No existe la integracion %', $1; end if;
  delete from balance.detalle where id_integracion = $1::int;
  insert into balance.detalle select $1::int, e->>'cuenta', e->>'descripcion', (e->>'debe')::numeric, (e->>'haber')::numeric
    from jsonb_array_elements(v_contenido) e;
  update balance.integracion i set ind_estado = (select case when coalesce(sum(d.debe), 0) = coalesce(sum(d.haber), 0) then 'P' else 'E' end
    from balance.detalle d where d.id_integracion = $1::int) where i.id = $1::int returning i.ind_estado into v_estado;
  return v_estado;
end $$;

create or replace function aud_listar_comprobantes(empresa text, libro text, anio text = null, mesini text = null, mesfin text = null,
  documento text = null, detalle text = null) returns setof comprobante language sql as $$
  select * from comprobante c where c.empresa = $1 and c.libro = $2 and ($3 is null or c.anio = $3::int) and ($4 is null or c.mes >= $4::int)
  and ($5 is null or c.mes <= $5::int) and ($6 is null or c.documento = $6) and ($7 is null or c.detalle = $7) order by c.id $$;

create or replace function aud_actualizar_estado_sunat(id int, estado text) returns int language sql as $$
  update comprobante c set estado_sunat = $2 where c.id = $1 returning c.id $$;

create or replace function aud_validar_ple(empresa text, libro text, anio text, desde text, hasta text) returns setof int language sql as $$
  update comprobante c set observacion_ple = coalesce(nullif(concat_ws('; ',
    case when c.ruc !~ '^[0-9]{11}$' then 'RUC no tiene 11 digitos' end,
    case when c.fecha_emision >= make_date(c.anio, c.mes, 1) + interval '1 month' then 'Fecha de emision posterior al periodo' end), ''), 'OK')
  where c.id in (select id from aud_listar_comprobantes($1, $2, $3, $4, $5)) returning c.id $$;

create or replace function aud_generar_conceptos(empresa text, libro text, anio text, mesini text, mesfin text) returns setof int language sql as $$
  update comprobante c set base = round(c.monto / 1.18, 2), igv = c.monto - round(c.monto / 1.18, 2)
  where c.id in (select id from aud_listar_comprobantes($1, $2, $3, $4, $5)) returning c.id $$;

create or replace function aud_cerrar_checklist(checklist text) returns text language sql as $$
  insert into checklist as k values ($1, 'CERRADO', now()) on conflict (id) do update set estado = 'CERRADO', fec_cierre = now() returning k.id $$;
